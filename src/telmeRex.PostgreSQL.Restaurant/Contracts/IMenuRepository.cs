/*
 * Declares menu operations: paging, CRUD, import from item lists, resolving a restaurant's active
 * menu, and queries for average-price updates and for menus changed since a given time.
 */
using telmeRex.Models.Menu.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface IMenuRepository
{
    Task<PagedList<RestaurantMenuDto>> GetMenusAsync(RestaurantMenuPageFilter filter);
    Task<Menu> CreateMenuAsync(RestaurantMenuCreateModel model);
    Task<Menu?> GetMenuAsync(Guid id, bool tracking = false);
    Task<Menu> UpdateMenuAsync(Menu existedMenu, RestaurantMenuUpdateModel model);
    Task<bool> DeleteMenuAsync(Menu? delMenu);
    Task<bool> IsMenuExistAsync(Guid id);
    Task<Menu> ImportMenuAsync(IReadOnlyCollection<RestaurantMenuImportItem> items, Guid restaurantId);
    /// <summary>
    /// Unlike GetActiveMenuAsync, this returns a non-nullable Guid, not a nullable entity.
    /// </summary>
    Task<Guid> GetActiveMenuIdAsync(Guid restaurantId);
    Task<Menu?> GetActiveMenuAsync(Guid restaurantId, CancellationToken cancellationToken = default);
    Task<int> UpdateAveragePriceAsync(DateTime lastUpdated, DateTime dateFrom, CancellationToken ct = default);
    Task<List<Menu>> SelectActiveMenusAsync(IReadOnlyCollection<Guid> restaurantIds, CancellationToken cancellationToken);
    /// <summary>
    /// These two methods return nothing and take no cancellation token.
    /// </summary>
    void ChangeMenuDateToAsync(Menu menu, DateTime to);
    void AddMenu(Menu menu);
    /// <summary>
    /// The result maps each Guid key to a sequence of Guids for menus updated after lastUpdated.
    /// </summary>
    Task<Dictionary<Guid, IEnumerable<Guid>>> SelectMenuIdsUpdatedAfterAsync(DateTime lastUpdated,
        CancellationToken cancellationToken = default);
}
