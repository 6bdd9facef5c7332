using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using telmeRex.Models.Category.Common;
using telmeRex.Models.Category.Customer;
using telmeRex.Models.Category.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Context;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;
using Category = telmeRex.PostgreSQL.Restaurant.Models.Category;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

/// <summary>
/// Provides access to the <see cref="Category"/> collection in the database.
/// </summary>
public class CategoryRepository : ICategoryRepository
{
    private readonly TelmeRexContext _context;

    /// <summary>
    /// Initializes a new instance of the <see cref="CategoryRepository"/> class,
    /// injecting database context async.
    /// The context is shared for all methods.
    /// </summary>
    /// <param name="context">Database context to work with.</param>
    public CategoryRepository(TelmeRexContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Gets all categories from the database.
    /// </summary>
    /// <param name="page">The page number to retrieve.</param>
    /// <param name="count">The number of items per page.</param>
    /// <param name="menuId">Menu id which can fetch from request headers <see cref="HeadersParam"/>.</param>
    /// <param name="search">Search string which can be used to filter results by title.</param>
    /// <returns>A Task that represents the asynchronous operation.</returns>
    public async Task<PagedList<RestaurantCategoryDto>> GetCategoriesAsync(
        int page,
        int count,
        Guid menuId,
        string search)
    {
        var categories = _context.Category
            .Include(x => x.Menu)
            .Where(x => !x.IsDeleted && x.MenuId == menuId)
            .OrderBy(x => x.Sort ?? int.MaxValue)
            .MapCategoryToDto();

        if (!string.IsNullOrEmpty(search))
        {
            categories = categories.Where(x => x.Title.ToLower().Contains(search.ToLower()));
        }

        return await PagedList<RestaurantCategoryDto>.CreateAsync(categories, page, count);
    }

    /// <summary>
    /// Creates a new category in the restaurant collection in the database.
    /// </summary>
    /// <param name="model">The category model for create category.</param>
    /// <returns>A Task that represents the asynchronous operation.</returns>
    public async Task<Category> CreateCategoryAsync(RestaurantCategoryCreateModel model)
    {
        var category = new Category
        {
            MenuId = model.MenuId,
            Title = model.Title,
            Code = model.Code,
            Sort = model.Sort,
            Description = model.Description,
            Schedule = model.Schedule
        };

        _context.Add(category);
        await _context.SaveChangesAsync();
        return category;
    }

    /// <summary>
    /// Gets category from the category collection in the database.
    /// </summary>
    /// <param name="id">The identifier of the category to retrieve.</param>
    /// <param name="tracking">Whether the query is tracking.</param>
    /// <returns>A Task that represents the asynchronous operation.</returns>
    public async Task<Category?> GetCategoryAsync(Guid id, bool tracking = false)
    {
        var category = _context.Category
            .Include(x => x.Menu)
            .AsQueryable();

        if (tracking)
        {
            category = category.AsTracking();
        }

        return await category
            .FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted);
    }

    /// <summary>
    /// Updates category in the restaurants collection in the database.
    /// </summary>
    /// <param name="existedCategory">Category to be updated.</param>
    /// <param name="model">The model which need to set to restaurant.</param>
    /// <returns>A Task that represents the asynchronous operation.</returns>
    public async Task<Category> UpdateCategoryAsync(Category existedCategory, RestaurantCategoryUpdateModel model)
    {
        existedCategory.Title = model.Title;
        existedCategory.Description = model.Description;
        existedCategory.Code = model.Code;
        existedCategory.Sort = model.Sort;
        existedCategory.Schedule = model.Schedule;
        existedCategory.UpdatedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();

        return existedCategory;
    }

    /// <summary>
    /// Deletes Category in the Categorys collection.
    /// </summary>
    /// <param name="category">Category to be deleted.</param>
    /// <returns>A Task that represents the asynchronous operation.</returns>
    public async Task<bool> DeleteCategoryAsync(Category category)
    {
        category.IsDeleted = true;
        category.UpdatedAt = DateTime.UtcNow;
        var deletedCount = await _context.SaveChangesAsync();
        return deletedCount > 0;
    }

    /// <summary>
    /// Gets the categories by its ids from the categories collection in the database.
    /// </summary>
    /// <param name="ids">The list of category identifiers.</param>
    /// <returns>A query over the matching categories.</returns>
    public IQueryable<Category> GetCategories(IEnumerable<Guid> ids)
    {
        return _context.Category
            .Where(c => ids.Contains(c.Id))
            .Include(x => x.Menu)
            .AsQueryable();
    }

    /// <summary>
    /// Checks if the category exists.
    /// </summary>
    /// <param name="id">The category identifier.</param>
    /// <returns>True if the category exists, false otherwise.</returns>
    public async Task<bool> IsCategoryExistAsync(Guid id)
    {
        return await _context.Category
            .AnyAsync(x => x.Id == id && !x.IsDeleted);
    }

    /// <summary>
    /// Gets all category from the database.
    /// </summary>
    /// <param name="filter">Filter for category.</param>
    /// <param name="menuId">Current restaurants menu identifier.</param>
    /// <param name="restaurantTimeZone">Restaurant time zone.</param>
    /// <returns>A Task that represents the asynchronous operation.</returns>
    public async Task<PagedList<CustomerCategoryDto>> GetCategoriesAsync(
        CustomerCategoryPageFilter filter,
        Guid menuId,
        int restaurantTimeZone)
    {
        var now = DateTime.UtcNow;
        var time = new TimeOnly(now.Hour, now.Minute);
        var dayOfWeek = (int)now.DayOfWeek;
        var previousDayOfWeek = dayOfWeek == 0 ? 6 : dayOfWeek - 1;


        var categories = _context.Category
            .Where(x => !x.IsDeleted
                && x.MenuId == menuId
                && (x.Schedule.Count == 0
                    || x.Schedule.Any(s =>
                        s.TimeFrom >= s.TimeTo &&
                        (s.Days.Contains(previousDayOfWeek) && (!s.TimeTo.HasValue || s.TimeTo >= time)
                        || s.Days.Contains(dayOfWeek) && (!s.TimeFrom.HasValue || s.TimeFrom <= time))
                        || (s.TimeFrom < s.TimeTo || !s.TimeFrom.HasValue || !s.TimeTo.HasValue)
                            && s.Days.Contains(dayOfWeek) && (!s.TimeFrom.HasValue || s.TimeFrom <= time)
                            && (!s.TimeTo.HasValue || s.TimeTo >= time))))
            .OrderBy(x => x.Sort ?? int.MaxValue)
            .AsQueryable()
            .MapCategoriesToCustomerDto(now, restaurantTimeZone);

        if (!string.IsNullOrEmpty(filter.Search))
        {
            categories = categories.Where(x => x.Title.ToLower().Contains(filter.Search.ToLower()));
        }

        return await PagedList<CustomerCategoryDto>.CreateAsync(categories, filter.Page, filter.Count);
    }
}
