/*
 * Upserts legacy restaurant data into the PostgreSQL context. Each method loads the tracked rows
 * that match the incoming records, copies the source fields onto rows that already exist, and adds
 * the remaining records as new entities. No method here saves, so all inserts and updates stay
 * pending in the injected TelmeRexContext until the caller commits them. Menus, categories, dishes
 * and dish-category links are matched by Id, while dish parameters are matched per dish by their
 * Param value.
 */
using Microsoft.EntityFrameworkCore;
using telmeRex.PostgreSQL.Restaurant.Context;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

public class LegacyMigrationRepository : ILegacyMigrationRepository
{
    private readonly TelmeRexContext _context;

    /// <summary>
    /// The context is received, not created, so its lifetime and the final save belong to whoever
    /// supplies it.
    /// </summary>
    public LegacyMigrationRepository(TelmeRexContext context)
    {
        this._context = context;
    }

    public async Task MigrateMenusAsync(List<Menu> menus)
    {
        // An empty list skips the database round trip entirely and changes nothing.
        if (menus.Any())
        {
            var menuIds = menus.Select(m => m.Id).ToList();
            // One query fetches every matching row at once through Contains. AsTracking makes the
            // plain property assignments below register as pending updates.
            var existingMenus = await _context.Menu.AsTracking()
                .Where(m => menuIds.Contains(m.Id))
                .ToDictionaryAsync(m => m.Id);

            foreach (var sourceMenu in menus)
            {
                if (existingMenus.TryGetValue(sourceMenu.Id, out var targetMenu))
                {
                    targetMenu.RestaurantId = sourceMenu.RestaurantId;
                    targetMenu.Title = sourceMenu.Title;
                    targetMenu.AvgPrice = sourceMenu.AvgPrice;
                    targetMenu.IsActive = sourceMenu.IsActive;
                    targetMenu.IsSpecial = sourceMenu.IsSpecial;
                    targetMenu.DateFrom = sourceMenu.DateFrom;
                    targetMenu.DateTo = sourceMenu.DateTo;
                    // UpdatedAt is stamped with the current UTC time rather than copied from the
                    // source, so it records when the migration touched the row.
                    targetMenu.UpdatedAt = DateTime.UtcNow;
                    targetMenu.IsDeleted = sourceMenu.IsDeleted;
                }
                else
                {
                    // The source object itself is attached as a new entity and keeps its own Id
                    // and field values, including any timestamps it carries.
                    _context.Menu.Add(sourceMenu);
                }
            }
        }
    }

    public async Task MigrateCategoriesAsync(List<Category> categories)
    {
        if (categories.Any())
        {
            var categoryIds = categories.Select(c => c.Id).ToList();
            var existingCategories = await _context.Category.AsTracking()
                .Where(c => categoryIds.Contains(c.Id))
                .ToDictionaryAsync(c => c.Id);

            foreach (var sourceCategory in categories)
            {
                if (existingCategories.TryGetValue(sourceCategory.Id, out var targetCategory))
                {
                    // Copying MenuId can move an existing category to a different menu.
                    targetCategory.MenuId = sourceCategory.MenuId;
                    targetCategory.Title = sourceCategory.Title;
                    targetCategory.Code = sourceCategory.Code;
                    targetCategory.Sort = sourceCategory.Sort;
                    targetCategory.Description = sourceCategory.Description;
                    targetCategory.UpdatedAt = DateTime.UtcNow;
                    targetCategory.IsDeleted = sourceCategory.IsDeleted;
                }
                else
                {
                    _context.Category.Add(sourceCategory);
                }
            }
        }
    }

    public async Task MigrateDishesAsync(List<Dish> dishes)
    {
        if (dishes.Any())
        {
            var dishIds = dishes.Select(d => d.Id).ToList();
            var existingDishes = await _context.Dish.AsTracking()
                .Where(d => dishIds.Contains(d.Id))
                .ToDictionaryAsync(d => d.Id);

            foreach (var sourceDish in dishes)
            {
                if (existingDishes.TryGetValue(sourceDish.Id, out var targetDish))
                {
                    targetDish.Title = sourceDish.Title;
                    targetDish.Description = sourceDish.Description;
                    targetDish.Code = sourceDish.Code;
                    targetDish.Price = sourceDish.Price;
                    targetDish.Image = sourceDish.Image;
                    targetDish.IsAddition = sourceDish.IsAddition;
                    targetDish.IsHidden = sourceDish.IsHidden;
                    // Only the listed fields are overwritten. Any other column on an existing dish
                    // keeps its stored value.
                    targetDish.UpdatedAt = DateTime.UtcNow;
                    targetDish.IsDeleted = sourceDish.IsDeleted;
                }
                else
                {
                    _context.Dish.Add(sourceDish);
                }
            }
        }
    }

    public async Task MigrateDishCategoriesAsync(List<DishCategory> dishCategories)
    {
        if (dishCategories.Any())
        {
            var dishCategoryIds = dishCategories.Select(dc => dc.Id).ToList();
            var existingDishCategories = await _context.DishCategory.AsTracking()
                .Where(dc => dishCategoryIds.Contains(dc.Id))
                .ToDictionaryAsync(dc => dc.Id);

            foreach (var sourceDishCategory in dishCategories)
            {
                if (existingDishCategories.TryGetValue(sourceDishCategory.Id, out var targetDishCategory))
                {
                    targetDishCategory.CategoryId = sourceDishCategory.CategoryId;
                    targetDishCategory.DishId = sourceDishCategory.DishId;
                    targetDishCategory.UpdatedAt = DateTime.UtcNow;
                    // IsDeleted is copied from the source, so a soft delete in the legacy data is
                    // carried over instead of the link being removed.
                    targetDishCategory.IsDeleted = sourceDishCategory.IsDeleted;
                }
                else
                {
                    _context.DishCategory.Add(sourceDishCategory);
                }
            }
        }
    }

    public async Task MigrateDishParamsAsync(List<DishParam> dishParams)
    {
        // This method has no empty check. An empty list yields no groups, so no query runs.
        // Otherwise one query is issued per distinct DishId.
        var paramsByDishId = dishParams.GroupBy(dp => dp.DishId);

        foreach (var group in paramsByDishId)
        {
            var dishId = group.Key;
            var existingParams = await _context.DishParam.AsTracking()
                .Where(dp => dp.DishId == dishId)
                .ToListAsync();

            foreach (var newParam in group)
            {
                // Parameters are matched by Param within one dish. For example, if dish 5 already
                // has "weight" and the input has "weight" and "volume", weight's Value is
                // overwritten and volume is added. Stored params absent from the input are left as
                // they are.
                var existingParam = existingParams.FirstOrDefault(ep => ep.Param == newParam.Param);
                if (existingParam != null)
                {
                    // Only Value and the timestamp are updated. IsDeleted and the other fields of
                    // an existing param are not copied from the source.
                    existingParam.Value = newParam.Value;
                    existingParam.UpdatedAt = DateTime.UtcNow;
                }
                else
                {
                    _context.DishParam.Add(newParam);
                }
            }
        }
    }
}
