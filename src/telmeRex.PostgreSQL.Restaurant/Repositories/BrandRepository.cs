using Microsoft.EntityFrameworkCore;
using telmeRex.Models.Brand.Admin;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Context;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

/// <summary>
/// Provides access to the <see cref="Brand"/> collection in the database.
/// </summary>
public class BrandRepository : IBrandRepository
{
    private readonly TelmeRexContext _context;

    /// <summary>
    /// Initializes a new instance of the <see cref="BrandRepository"/> class,
    /// injecting database context async.
    /// The context is shared for all methods.
    /// </summary>
    /// <param name="context">
    /// Database context to work with.
    /// </param>
    public BrandRepository(TelmeRexContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Gets all Brands from the database.
    /// </summary>
    /// <param name="page">The page number to retrieve.</param>
    /// <param name="count">The number of items per page.</param>
    /// <param name="search">Search string which can be used to filter results by title.</param>
    /// <returns>A Task that represents the asynchronous operation.</returns>
    public async Task<PagedList<AdminBrandDto>> GetBrandsAsync(
        int page,
        int count,
        string search)
    {
        var brands = _context.Brand
            .Where(x => !x.IsDeleted)
            .MapBrandToAdminBrandDto();

        if (!string.IsNullOrEmpty(search))
        {
            brands = brands.Where(x => x.Title.ToLower().Contains(search.ToLower()));
        }

        return await PagedList<AdminBrandDto>.CreateAsync(brands, page, count);
    }

    /// <summary>
    /// Creates a new Brand in the brands collection in the database.
    /// </summary>
    /// <param name="model">The Brand model for create Brand.</param>
    /// <returns>A Task that represents the asynchronous operation.</returns>
    public async Task<Brand> CreateBrandAsync(AdminBrandCreate model)
    {
        var brand = new Brand { Title = model.Title };
        _context.Brand.Add(brand);
        await _context.SaveChangesAsync();
        return brand;
    }

    /// <summary>
    /// Gets Brand from the brands collection in the database.
    /// </summary>
    /// <param name="id">The identifier of the Brand to retrieve.</param>
    /// <param name="tracking">Whether the query is tracking.</param>
    /// <returns>A Task that represents the asynchronous operation.</returns>
    public async Task<Brand?> GetBrandAsync(Guid id, bool tracking = false)
    {
        var brand = _context.Brand
            .AsQueryable();

        if (tracking)
        {
            brand = brand.AsTracking();
        }

        return await brand
            .FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted);
    }

    /// <summary>
    /// Updates Brand in the brands collection in the database.
    /// </summary>
    /// <param name="existedBrand">Brand to be updated.</param>
    /// <param name="model">The model which need to set to brand.</param>
    /// <returns>A Task that represents the asynchronous operation.</returns>
    public async Task<Brand> UpdateBrandAsync(
        Brand existedBrand,
        AdminBrandCreate model)
    {
        existedBrand.Title = model.Title;
        existedBrand.UpdatedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();

        return existedBrand;
    }

    /// <summary>
    /// Deletes Brand in the Brands collection.
    /// </summary>
    /// <param name="delBrand">Brand to be deleted.</param>
    /// <returns>A Task that represents the asynchronous operation.</returns>
    public async Task<bool> DeleteBrandAsync(Brand delBrand)
    {
        delBrand.IsDeleted = true;
        delBrand.UpdatedAt = DateTime.UtcNow;
        var deletedCount = await _context.SaveChangesAsync();

        return deletedCount > 0;
    }

    /// <summary>
    /// Determines whether the title exists in brands table.
    /// </summary>
    /// <param name="title"> Brand title.</param>
    /// <param name="id">Brand id.</param>
    /// <returns>A Task that represents the asynchronous operation.</returns>
    public async Task<bool> IsBrandTitleExistAsync(string title, Guid? id)
    {
        var brandTitle = _context.Brand.AsQueryable();
        if (id != null)
        {
            brandTitle = brandTitle.Where(x => x.Id != id);
        }

        return await brandTitle
            .AnyAsync(x => string.Equals(x.Title.ToLower(), title.ToLower())
                && !x.IsDeleted);
    }

    /// <summary>
    /// Determines whether the brand exists in brands table.
    /// </summary>
    /// <param name="id">The identifier of the brand to retrieve.</param>
    /// <returns>A Task that represents the asynchronous operation.</returns>
    public async Task<bool> IsBrandExistAsync(Guid id)
    {
        return await _context.Brand
            .AnyAsync(x => x.Id == id && !x.IsDeleted);
    }

    /// <summary>
    /// Determines whether the brand consists any restaurants.
    /// </summary>
    /// <param name="brandId">Brand id.</param>
    /// <returns>A Task that represents the asynchronous operation.</returns>
    public async Task<bool> IsBrandHasNotDeletedRestaurantsAsync(Guid brandId)
    {
        return await _context.Restaurant
            .AnyAsync(x => x.BrandId == brandId && !x.IsDeleted);
    }
}
