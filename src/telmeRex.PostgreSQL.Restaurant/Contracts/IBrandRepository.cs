/*
 * Declares the brand data operations used by admin code: paged search, create, update and delete,
 * plus existence and title-uniqueness checks.
 */
using telmeRex.Models.Brand.Admin;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface IBrandRepository
{
    Task<PagedList<AdminBrandDto>> GetBrandsAsync(int page, int count, string? search);
    Task<Brand> CreateBrandAsync(AdminBrandCreate model);
    /// <summary>
    /// Update receives an already loaded brand and applies the create model's values to it.
    /// </summary>
    Task<Brand> UpdateBrandAsync(Brand existedBrand, AdminBrandCreate model);
    Task<Brand?> GetBrandAsync(Guid id, bool tracking = false);
    Task<bool> DeleteBrandAsync(Brand delBrand);
    /// <summary>
    /// The optional id lets the uniqueness check be made for an existing brand as well as for a new
    /// one.
    /// </summary>
    Task<bool> IsBrandTitleExistAsync(string title, Guid? id);
    Task<bool> IsBrandExistAsync(Guid id);
    Task<bool> IsBrandHasNotDeletedRestaurantsAsync(Guid brandId);
}
