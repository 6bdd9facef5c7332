/*
 * Declares category operations for two audiences: restaurant-side paging and editing within a
 * menu, and a customer-side paged listing.
 */
using telmeRex.Models.Category.Customer;
using telmeRex.Models.Category.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface ICategoryRepository
{
    Task<PagedList<RestaurantCategoryDto>> GetCategoriesAsync(int page, int count, Guid menuId, string? search);
    Task<Category> CreateCategoryAsync(RestaurantCategoryCreateModel model);
    Task<Category?> GetCategoryAsync(Guid id, bool tracking = false);
    Task<Category> UpdateCategoryAsync(Category existedCategory, RestaurantCategoryUpdateModel model);
    Task<bool> DeleteCategoryAsync(Category category);
    /// <summary>
    /// This returns an IQueryable, so callers can compose further filters before the query runs
    /// against the database.
    /// </summary>
    IQueryable<Category> GetCategories(IEnumerable<Guid> ids);
    Task<bool> IsCategoryExistAsync(Guid id);
    /// <summary>
    /// The customer overload also takes the restaurant's time zone as an int, alongside its filter
    /// and menu id.
    /// </summary>
    Task<PagedList<CustomerCategoryDto>> GetCategoriesAsync(CustomerCategoryPageFilter filter, Guid menuId, int restaurantTimeZone);
}
