/*
 * Stores and reads restaurant menus through a shared EF Core context, hiding soft-deleted rows
 * (IsDeleted) from most queries. Reads feed either paged DTO lists or entities. UpdateMenuAsync
 * and DeleteMenuAsync save only if the menu passed in is tracked by this same context, for example
 * one loaded by GetMenuAsync with tracking set to true. AddMenu and ChangeMenuDateToAsync only
 * change in-memory state, so a later SaveChanges on the context is needed to persist them.
 */
using telmeRex.Models.Menu.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Context;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;
using Microsoft.EntityFrameworkCore;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

public class MenuRepository : IMenuRepository
{
    /// <summary>
    /// Every method shares this context's change tracker, so a SaveChangesAsync call in one method
    /// also writes changes staged by another.
    /// </summary>
    private readonly TelmeRexContext _context;

    public MenuRepository(TelmeRexContext context)
    {
        _context = context;
    }

    public async Task<PagedList<RestaurantMenuDto>> GetMenusAsync(RestaurantMenuPageFilter filter)
    {
        // Each date filter applies only when its bound is set. A menu running from day 1 to day 10
        // passes the range day 1 to day 15, but fails the range day 5 to day 15.
        var query = _context.Menu
            .Include(x => x.Restaurant)
            .Where(x => x.RestaurantId == filter.RestaurantId && !x.IsDeleted)
            .Where(x => !filter.DateFrom.HasValue || x.DateFrom >= filter.DateFrom)
            .Where(x => !filter.DateTo.HasValue || x.DateTo <= filter.DateTo)
            .MapMenuToDto();

        // Paging runs over the projected DTO query, so only the requested page's rows are
        // materialized.
        var result = await PagedList<RestaurantMenuDto>.CreateAsync(query, filter.Page, filter.Count);
        return result;
    }

    public async Task<Menu> CreateMenuAsync(RestaurantMenuCreateModel model)
    {
        var entry = new Menu
        {
            RestaurantId = model.RestaurantId,
            Title = model.Title,
            IsActive = model.IsActive,
            DateFrom = model.DateFrom,
            DateTo = model.DateTo
        };

        _context.Add(entry);
        await _context.SaveChangesAsync();

        return entry;
    }

    /// <summary>
    /// Only stages the insert; nothing is written until the context is saved.
    /// </summary>
    public void AddMenu(Menu menu)
    {
        _context.Add(menu);
    }

    public async Task<Menu> GetMenuAsync(Guid id, bool tracking = false)
    {
        var query = _context.Menu.Include(x => x.Restaurant).AsQueryable();

        // Tracking is opt-in so the returned entity can later be changed and saved by
        // UpdateMenuAsync or DeleteMenuAsync.
        if (tracking)
            query = query.AsTracking();

        // Returns null both for an unknown id and for a soft-deleted menu.
        return await query.FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted);
    }

    public async Task<Menu> UpdateMenuAsync(Menu existedMenu, RestaurantMenuUpdateModel model)
    {
        existedMenu.Title = model.Title;
        existedMenu.IsActive = model.IsActive;
        existedMenu.DateFrom = model.DateFrom;
        existedMenu.DateTo = model.DateTo;
        // Bumping UpdatedAt is what lets UpdateAveragePriceAsync and
        // SelectMenuIdsUpdatedAfterAsync pick this menu up.
        existedMenu.UpdatedAt = DateTime.UtcNow;

        await _context.SaveChangesAsync();

        return existedMenu;
    }

    public async Task<bool> DeleteMenuAsync(Menu delMenu)
    {
        // Soft delete: the row stays and queries filter it out.
        delMenu.IsDeleted = true;
        delMenu.UpdatedAt = DateTime.UtcNow;

        var result = await _context.SaveChangesAsync();
        // The count covers every pending change in the context, so true does not prove this
        // particular menu was written.
        return result > 0;
    }

    public async Task<bool> IsMenuExistAsync(Guid id)
    {
        var isExist = await _context.Menu.AnyAsync(x => x.Id == id && !x.IsDeleted);
        return isExist;
    }

    public async Task<Models.Menu> ImportMenuAsync(IReadOnlyCollection<RestaurantMenuImportItem> items, Guid restaurantId)
    {
        // Throws on an empty collection. The first item's DateFrom dates the whole menu and its
        // title.
        var date = items.First().DateFrom;
        var menu = new Models.Menu
        {
            RestaurantId = restaurantId,
            DateFrom = date,
            Title = $"Меню на {date.Date.ToShortDateString()}"
        };

        // Categories are keyed by exact name with the default ordinal comparer, so "Soups" twice
        // shares one category while "soups" makes a separate one.
        var menuCategories = new Dictionary<string, Category>();
        foreach (var item in items)
        {
            if (!menuCategories.TryGetValue(item.Category, out var category))
            {
                category = new Category
                {
                    Menu = menu,
                    Title = item.Category,
                    DishCategories = new HashSet<DishCategory>(),
                };
                
                menuCategories.Add(item.Category, category);
            }
            
            // Each item creates a new Dish, even when its code repeats an earlier item.
            category.DishCategories.Add(new ()
            {
                Category = category,
                Dish = new()
                {
                    Title = item.DishTitle,
                    Description = item.DishStructure,
                    Code = item.DishCode,
                    Price = item.DishPrice,
                    DishParams = item.DishParams.Select(x => new DishParam
                    {
                        Param = x.Param,
                        Value = x.Value
                    }).ToArray()
                }
            });
        }

        menu.Categories = menuCategories.Values;
        
        // Adding the root inserts the whole graph of categories, links, dishes and params in one
        // save.
        _context.Add(menu);
        await _context.SaveChangesAsync();

        return menu;
    }

    public async Task<Guid> GetActiveMenuIdAsync(Guid restaurantId)
    {
        // Picks the latest-starting active menu that has already begun, ignoring DateTo. Returns
        // Guid.Empty when none match.
        var menuId = await _context.Menu
            .OrderByDescending(x => x.DateFrom)
            .Where(x => x.RestaurantId == restaurantId && !x.IsDeleted && x.IsActive && x.DateFrom < DateTime.UtcNow)
            .Select(x => x.Id)
            .FirstOrDefaultAsync();

        return menuId;
    }
    
    public async Task<Menu> GetActiveMenuAsync(Guid restaurantId, CancellationToken cancellationToken = default)
    {
        var menu = await _context.Menu
            .OrderByDescending(x => x.DateFrom)
            .Where(x => x.RestaurantId == restaurantId && !x.IsDeleted && x.IsActive && x.DateFrom < DateTime.UtcNow)
            .AsTracking()
            .FirstOrDefaultAsync(cancellationToken);

        return menu;
    }

    public Task<int> UpdateAveragePriceAsync(DateTime lastUpdated, DateTime dateFrom, CancellationToken ct = default)
    {
        // A set-based update runs in the database without loading entities, and the return value
        // is the number of menus updated. It only recomputes menus in force on dateFrom that have
        // changes since lastUpdated, averaging visible non-addition dishes; for example, prices
        // 100, 150 and 250 give 166.67, stored as 167. A menu with no such dishes gets 0.
        return _context.Menu
            .Where(m => !m.IsDeleted && m.IsActive && m.DateFrom <= dateFrom && (m.DateTo == null || m.DateTo > dateFrom)
                        && (m.UpdatedAt >= lastUpdated
                            || m.Categories.Any(c => c.UpdatedAt >= lastUpdated
                                || c.DishCategories.Any(dc => dc.UpdatedAt >= lastUpdated || dc.Dish.UpdatedAt >= lastUpdated))))
            .ExecuteUpdateAsync(x => x
                .SetProperty(m => m.AvgPrice, m => (int)Math.Round(_context.Dish
                    .Where(d => !d.IsDeleted && !d.IsHidden && !d.IsAddition
                                && d.DishCategories.Any(dc =>
                                    !dc.IsDeleted && !dc.Category.IsDeleted && dc.Category.MenuId == m.Id))
                    .Average(d => (double?)d.Price) ?? 0)), ct);
    }

    public async Task<List<Menu>> SelectActiveMenusAsync(IReadOnlyCollection<Guid> restaurantIds, CancellationToken cancellationToken)
    {
        // A restaurant can contribute several menus here, newest first.
        var menus = await _context.Menu
            .OrderByDescending(x => x.DateFrom)
            .Where(x => restaurantIds.Contains(x.RestaurantId) && !x.IsDeleted && x.IsActive && x.DateFrom < DateTime.UtcNow)
            .ToListAsync(cancellationToken);

        return menus;
    }

    public void ChangeMenuDateToAsync(Menu menu, DateTime to)
    {
        // Only changes the property; it is persisted on the next save.
        menu.DateTo = to;
    }

    public async Task<Dictionary<Guid, IEnumerable<Guid>>> SelectMenuIdsUpdatedAfterAsync(DateTime lastUpdated, 
        CancellationToken cancellationToken = default)
    {
        // Soft-deleted menus are not excluded here. Ids are grouped per restaurant.
        var menus = await _context.Menu
            .Where(m => m.DateFrom < DateTime.UtcNow && m.UpdatedAt >= lastUpdated)
            .Select(m => new { m.Id, m.RestaurantId })
            .GroupBy(m => m.RestaurantId, x => x.Id)
            .ToDictionaryAsync(
                x => x.Key, 
                x => x.AsEnumerable(),
                cancellationToken);
        
        return menus;
    }
}
