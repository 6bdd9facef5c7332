/*
 * Declares dish operations: restaurant and customer paged listings, editing, image handling,
 * dish-category queries for order positions, hiding dishes by code, and schedule and price
 * lookups.
 */
using telmeRex.Models.Dish.Common;
using telmeRex.Models.Dish.Customer;
using telmeRex.Models.Dish.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.Shared.Enums;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface IDishRepository
{
    Task<PagedList<RestaurantDishDto>> GetDishesAsync(int page, int count, Guid menuId, Guid? categoryId, string? search);
    Task<Dish> CreateDishAsync(RestaurantDishCreateModel model);
    /// <summary>
    /// Both flags default to a tracked-off load with extended includes. Pass tracking true when the
    /// returned dish will be modified and saved.
    /// </summary>
    Task<Dish?> GetDishAsync(Guid id, bool tracking = false, bool extendedInclude = true);
    Task<Dish> UpdateDishAsync(Dish existedDish, RestaurantDishUpdateModel updateDishModel);
    Task<bool> DeleteDishAsync(Dish? dish);
    Task<PagedList<CustomerDishDto>> GetDishesAsync(CustomerDishPageFilter filter, Guid menuId);
    /// <summary>
    /// The two overloads differ only in whether results are also limited to one menu.
    /// </summary>
    IQueryable<DishCategory> GetDishCategories(IEnumerable<Guid> ids, Guid menuId);
    IQueryable<DishCategory> GetDishCategories(IEnumerable<Guid> ids);
    Task<DishCategoryItem[]> GetDishCategoryItemAsync(ICollection<OrderPosition> positions, Guid menuId);
    Task<bool> IsDishExistAsync(Guid id);
    Task<Dish> SaveDishImageAsync(Dish dish, string  source);
    Task<bool> DeleteDishImageAsync(Dish dish);
    Task<bool> IsValidCategoriesDishesScheduleAsync(IEnumerable<Guid> dishesIds, DateTime dateTime);
    /// <summary>
    /// Returns an int along with the menu, the codes and the hide flag, and accepts a cancellation
    /// token.
    /// </summary>
    Task<int> SetHideAsync(Guid menuId, IReadOnlyCollection<string> codes, bool isHide, CancellationToken ct);
    /// <summary>
    /// The result is a HashSet of title and price pairs, so identical pairs collapse into one
    /// entry.
    /// </summary>
    Task<HashSet<(string Title, int Price)>> SelectActiveDishPricesAsync(Guid menuId, CancellationToken cancellationToken = default);
}
