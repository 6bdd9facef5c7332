/*
 * Reads and writes restaurant menu dishes through an EF Core context, with deletion done by
 * setting a flag rather than removing rows. The restaurant-side and customer-side listings both
 * start from non-deleted dishes linked to a given menu and project them with the configured image
 * URL path. They then apply optional category and case-insensitive title filters before paging.
 * Updates diff category links against the requested ids, replace additions and params wholesale,
 * and commit everything in one save. Order helpers read dish-category rows to report per-dish
 * state and to check category schedules against a moment in time.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using telmeRex.Models.Category.Common;
using telmeRex.Models.Common;
using telmeRex.Models.Dish.Common;
using telmeRex.Models.Dish.Customer;
using telmeRex.Models.Dish.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Context;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

/// <inheritdoc />
public class DishRepository: IDishRepository
{
    private readonly TelmeRexContext _context;
    /// <summary>
    /// Image settings; only UrlPath is used, passed to both DTO projections.
    /// </summary>
    private readonly ImageSettings _settings;

    /// <summary>
    /// Конструктор репозитория блюд в ресторане
    /// </summary>
    public DishRepository(TelmeRexContext context, IOptions<ImageSettings> settings)
    {
        _context = context;
        // The options value is read once here and kept for the repository's lifetime.
        _settings = settings.Value;
    }

    /// <inheritdoc />
    public async Task<PagedList<RestaurantDishDto>> GetDishesAsync(int page, int count, Guid menuId, Guid? categoryId, string? search)
    {
        // Keeps a dish if it is not deleted and at least one of its category links points into
        // this menu, even a link to a deleted category.
        var dishQuery = _context.Dish!.AsSingleQuery()
            .Include(x=>x.DishParams)
            .Include(x=>x.Additions)
            .Include(x=>x.DishCategories)
            .ThenInclude(x=>x.Category)
            .Where(x => !x.IsDeleted && x.DishCategories.Any(d=>d.Category.MenuId == menuId));
            
        var dishes = dishQuery.MapDishToDto(menuId, _settings.UrlPath);

        if (categoryId.HasValue)
        {
            dishes = dishes.Where(x => x.Categories.Any(d => d == categoryId));
        }

        if (!string.IsNullOrEmpty(search))
        {
            // Both sides are lowered, so the substring match ignores case, e.g. search "SOUP"
            // matches the title "Tomato soup".
            dishes = dishes.Where(x => x.Title.ToLower().Contains(search.ToLower()));
        }

        return await PagedList<RestaurantDishDto>.CreateAsync(dishes, page, count);
    }

    /// <inheritdoc />
    public async Task<Dish> CreateDishAsync(RestaurantDishCreateModel model)
    {
        // Unlike UpdateDishAsync, ParentDishId is not set on the addition rows; they are attached
        // only through the Additions collection of the new dish.
        var dish = new Dish
        {
            Title = model.Title,
            Description = model.Description,
            Price = model.Price,
            IsAddition = model.IsAddition,
            IsHidden = model.IsHidden,
            Additions = model.Additions.Select(x => new DishAddition { DishId = x }).ToHashSet(),
            DishCategories = model.Categories.Select(x => new DishCategory { CategoryId = x }).ToHashSet(),
            DishParams = model.Params.Select(x => new DishParam
            {
                Param = x.Param,
                Value = x.Value
            }).ToHashSet()
        };
        // Adding the root adds its child category, addition and param rows too, and one save
        // writes them all.
        _context.Add(dish);
        await _context.SaveChangesAsync();
        return dish;
    }

    /// <inheritdoc />
    public async Task<Dish?> GetDishAsync(Guid id, bool tracking = false, bool extendedInclude = true)
    {
        // Tracking is opt-in; UpdateDishAsync needs a tracked entity with its navigations loaded,
        // so it should come from this method with tracking and extendedInclude set.
        var dish = _context.Dish!.AsSingleQuery();
        if (tracking)
        {
            dish = dish.AsTracking();
        }

        if (extendedInclude)
        {
            dish = dish.Include(x=>x.DishParams)
                .Include(x=>x.DishAdditions)
                .Include(x=>x.Additions)
                .Include(x=>x.DishCategories)
                .ThenInclude(x=>x.Category)
                .ThenInclude(x => x.Menu);
        }
        
        // A soft-deleted dish yields null, the same as a missing id.
        return await dish.FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted);
    }

    /// <inheritdoc />
    public async Task<Dish?> UpdateDishAsync(Dish existedDish, RestaurantDishUpdateModel updateDishModel)
    {
        // One timestamp is shared by the new param rows and the dish itself.
        var nowUtc = DateTime.UtcNow;
        // Copied once so the delete, touch and add steps all compare against the same set of
        // existing links.
        var existedDishCategories = existedDish.DishCategories.ToList();
        // Example: existing links {A, B}, requested {B, C}: A is marked deleted, B gets a new
        // UpdatedAt, and a link to C is added.
        DeleteDishCategories(existedDishCategories, updateDishModel.Categories);
        UpdateDishCategories(existedDishCategories, updateDishModel.Categories);
        await AddDishCategories(existedDishCategories, updateDishModel.Categories, existedDish.Id);
        // Additions and params are not diffed; all old rows are removed and the requested ones
        // re-created.
        _context.RemoveRange(existedDish.Additions);
        _context.RemoveRange(existedDish.DishParams);

        await _context.DishAddition!
            .AddRangeAsync(updateDishModel.Additions
                .Select(x => new DishAddition {DishId = x, ParentDishId = existedDish.Id}));
        
        await _context.DishParam!.AddRangeAsync(updateDishModel.Params.Select(x => new DishParam
        {
            DishId = existedDish.Id,
            Param = x.Param,
            Value = x.Value,
            CreatedAt = nowUtc,
            UpdatedAt = nowUtc
        }));
        existedDish.Title = updateDishModel.Title;
        existedDish.Description = updateDishModel.Description;
        existedDish.Price = updateDishModel.Price;
        existedDish.IsAddition = updateDishModel.IsAddition;
        existedDish.IsHidden = updateDishModel.IsHidden;
        existedDish.UpdatedAt = nowUtc;

        // A single save commits the link changes, the replaced rows and the scalar edits; the
        // scalar edits are saved only if existedDish is tracked by this context.
        await _context.SaveChangesAsync();

        return existedDish;
    }

    /// <inheritdoc />
    public async Task<bool> DeleteDishAsync(Dish dish)
    {
        // Soft delete; the result is true only if the save wrote a row, which requires the dish to
        // be tracked by this context.
        dish.IsDeleted = true;
        dish.UpdatedAt = DateTime.UtcNow;

        return await _context.SaveChangesAsync() > 0;
    }

    /// <inheritdoc />
    public IQueryable<DishCategory> GetDishCategories(IEnumerable<Guid> ids, Guid menuId)
    {
        // Restricts links to categories of the given menu; the overload below drops that
        // restriction.
        return _context.DishCategory!.Include(x=>x.Dish)
            .Include(x=>x.Category)
            .Where(x => ids.Contains(x.DishId) && x.Category.MenuId == menuId)
            .AsQueryable();
    }

    /// <inheritdoc />
    public IQueryable<DishCategory> GetDishCategories(IEnumerable<Guid> ids)
    {
        return _context.DishCategory!.Include(x=>x.Dish)
            .Include(x=>x.Category)
            .Where(x => ids.Contains(x.DishId))
            .AsQueryable();
    }
    
    /// <inheritdoc />
    public async Task<DishCategoryItem[]> GetDishCategoryItemAsync(ICollection<OrderPosition> positions, Guid menuId)
    {
        // Grouping per dish collapses a dish that sits in several categories into one row.
        // CategoryIsDeleted is true only when every such category is deleted: a dish in a deleted
        // category X and a live category Y gets false. The schedules of all its categories are
        // concatenated.
        var response = await GetDishCategories(positions.Select(x => x.DishId), menuId)
            .GroupBy(dc => new
            {
                dc.Dish.Id,
                dc.Dish.Title,
                dc.Dish.IsDeleted,
                dc.Dish.IsHidden,
                dc.Dish.Price
            })
            .Select(g => new
            {
                DishId = g.Key.Id,
                g.Key.Title,
                g.Key.IsDeleted,
                g.Key.IsHidden,
                g.Key.Price,
                CategoryIsDeleted = g.All(x => x.Category.IsDeleted),
                CategorySchedule = g.SelectMany(x => x.Category.Schedule).ToList()
            })
            .ToArrayAsync();

        // An inner join on DishId keeps each position's Count. Positions whose dish has no link in
        // this menu are dropped, and two positions for one dish give two items.
        return positions.Join(response,
            p => p.DishId,
            d => d.DishId,
            (p, d) => new DishCategoryItem
        {
            DishId = d.DishId,
            Title = d.Title,
            IsDeleted = d.IsDeleted,
            IsHidden = d.IsHidden,
            Price = d.Price,
            Count = p.Count,
            CategoryIsDeleted = d.CategoryIsDeleted,
            CategorySchedule = d.CategorySchedule
        }).ToArray();
    }

    /// <inheritdoc />
    public async Task<bool> IsDishExistAsync(Guid id)
    {
        // Soft-deleted dishes count as not existing.
        return await _context.Dish!.AnyAsync(x => x.Id == id && !x.IsDeleted);
    }

    /// <inheritdoc />
    public async Task<Dish> SaveDishImageAsync(Dish dish, string source)
    {
        // Only the stored source string changes; the save needs the dish to be tracked to write
        // it.
        dish.Image = source;
        dish.UpdatedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();
        return dish;
    }

    /// <inheritdoc />
    public async Task<PagedList<CustomerDishDto>> GetDishesAsync(CustomerDishPageFilter filter, Guid menuId)
    {
        // Customers see only dishes that are not deleted, not hidden, not marked as additions, and
        // linked to at least one non-deleted category of this menu.
        var dishQuery = _context.Dish!.AsSingleQuery()
            .Include(x=>x.DishParams)
            .Include(x=>x.DishAdditions)
            .Include(x=>x.Additions)
            .Include(x=>x.DishCategories)
            .ThenInclude(dc => dc.Category)
            .Where(x=> !x.IsDeleted && !x.IsHidden && !x.IsAddition && x.DishCategories.Any(dc => !dc.Category.IsDeleted && dc.Category.MenuId == menuId));

        var dishes = dishQuery.MapDishToCustomerDto(menuId, _settings.UrlPath);

        if (filter.CategoryId.HasValue)
        {
            dishes = dishes.Where(x => x.Categories.Any(d => d == filter.CategoryId));
        }

        if (!string.IsNullOrEmpty(filter.Search))
        {
            dishes = dishes.Where(x => x.Title.ToLower().Contains(filter.Search.ToLower()));
        }

        return await PagedList<CustomerDishDto>.CreateAsync(dishes, filter.Page, filter.Count);
    }

    /// <inheritdoc />
    public Task<int> SetHideAsync(Guid menuId, IReadOnlyCollection<string> codes, bool isHide, CancellationToken ct)
    {
        // Runs as one bulk UPDATE in the database, bypassing the change tracker. Already loaded
        // Dish instances keep their old values, and the result is the number of rows changed.
        return _context.Dish!
            .Where(x => !x.IsDeleted
                        && codes.Contains(x.Code)
                        && x.DishCategories.Any(dc => dc.Category.MenuId == menuId))
            .ExecuteUpdateAsync(x => x
                .SetProperty(d => d.IsHidden, isHide)
                .SetProperty(d => d.UpdatedAt, DateTime.UtcNow), ct);
    }

    /// <summary>
    /// Returns distinct title and price pairs of live dishes reached through live links and
    /// categories of the menu, so two dishes with equal title and price give one entry.
    /// </summary>
    public async Task<HashSet<(string Title, int Price)>> SelectActiveDishPricesAsync(
        Guid menuId,
        CancellationToken cancellationToken = default)
    {
        var result = await _context.DishCategory!
            .Where(dc => dc.Category.MenuId == menuId
                         && !dc.IsDeleted
                         && !dc.Category.IsDeleted
                         && !dc.Dish.IsDeleted)
            .Select(x => new { x.Dish.Title, x.Dish.Price })
            .Distinct()
            .ToArrayAsync(cancellationToken: cancellationToken);

        // Tuples are built only after materialization, since expression trees cannot contain tuple
        // literals.
        return result.Select(x => (x.Title, x.Price)).ToHashSet();
    }

    /// <inheritdoc />
    public async Task<bool> DeleteDishImageAsync(Dish dish)
    {
        // Only the stored reference is cleared; the result is true if the save wrote a row.
        dish.Image = null;
        dish.UpdatedAt = DateTime.UtcNow;
        return await _context.SaveChangesAsync() > 0;
    }

    /// <inheritdoc />
    public async Task<bool> IsValidCategoriesDishesScheduleAsync(IEnumerable<Guid> dishesIds, DateTime dateTime)
    {
        // Seconds are dropped, so 14:30:59 is compared as 14:30.
        var time = new TimeOnly(dateTime.Hour, dateTime.Minute);

        // Only links to live categories with a non-empty schedule are read, so a dish without such
        // a category is absent from the result and is not constrained.
        var response = await _context.DishCategory!
            .Include(x => x.Dish)
            .Include(x => x.Category)
            .Where(x =>
                dishesIds.Contains(x.DishId) &&
                !x.Category.IsDeleted &&
                x.Category.Schedule != null && x.Category.Schedule.Count > 0)
            .Select(x => new { x.DishId, x.Category.Schedule })
            .GroupBy(x => x.DishId)
            .ToArrayAsync();

        // Merges the windows of all of a dish's scheduled categories into one array.
        var dishSchedules = response
            .Select(x => new { x.Key, Schedule = x.SelectMany(dc => dc.Schedule).ToArray() })
            .ToArray();

        // Days must use DayOfWeek numbering, Sunday as 0. Both bounds are inclusive, and a window
        // whose TimeFrom is later than TimeTo matches no time.
        bool IsValid(CategorySchedule s)
            => s.Days.Contains((int)dateTime.DayOfWeek)
               && s.TimeFrom <= time
               && s.TimeTo >= time;

        // True when no requested dish is scheduled, or when each scheduled dish has a matching
        // window. Example: at Monday 10:00, a dish whose only window is Monday 11:00 to 15:00
        // makes the whole result false.
        return dishSchedules.Length == 0 || dishSchedules.All(x => x.Schedule.Any(IsValid));
    }

    /// <summary>
    /// Existing links whose CategoryId is absent from the requested ids have an empty join group
    /// and are marked for removal.
    /// </summary>
    private void DeleteDishCategories(IEnumerable<DishCategory> existedDishCategories,
        IEnumerable<Guid> newDishCategories)
    {
        var deletedCategories = existedDishCategories
            .GroupJoin(newDishCategories,
                existedCategories => existedCategories.CategoryId,
                updatedCategories => updatedCategories,
                (existedCategories, leftJoinResult) => new {existedCategories, leftJoinResult})
            .Where(b => !b.leftJoinResult.Any())
            .Select(b => b.existedCategories)
            .ToList();
        
        _context.DishCategory!.RemoveRange(deletedCategories);
    }
    
    /// <summary>
    /// A left join keeps requested ids with no existing link. Such ids become new link rows, and a
    /// repeated id in the request is added twice. The AddRangeAsync task is returned for the caller
    /// to await.
    /// </summary>
    private Task AddDishCategories(IEnumerable<DishCategory> existedDishCategories,
        IEnumerable<Guid> newDishCategories, Guid dishId)
    {
        var addedCategories = newDishCategories
            .GroupJoin(existedDishCategories,
                updatedCategories => updatedCategories,
                existedCategories => existedCategories.CategoryId,
                (updatedCategories, leftJoinResult) => new {updatedCategories, leftJoinResult})
            .SelectMany(b => b.leftJoinResult.DefaultIfEmpty(),
                (b, existedCategories) => new {b, existedCategories})
            .Where(b => b.existedCategories == null)
            .Select(b => b.b.updatedCategories)
            .ToList();
        
        return _context.DishCategory!.AddRangeAsync(addedCategories.Select(x => new DishCategory
        {
            DishId = dishId,
            CategoryId = x,
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow
        }));
    }

    /// <summary>
    /// The inner join yields existing links whose category is still requested; only their UpdatedAt
    /// changes.
    /// </summary>
    private void UpdateDishCategories(IEnumerable<DishCategory> existedDishCategories, IEnumerable<Guid> newDishCategories)
    {
        var updatedCategories = existedDishCategories.Join(newDishCategories,
            existedCategories => existedCategories.CategoryId,
            updatedCategories => updatedCategories,
            (existedCategories, updatedCategories) => existedCategories).ToList();
        
        foreach (var dishCategory in updatedCategories)
        {
            dishCategory.UpdatedAt = DateTime.UtcNow;
        }
    }
}
