/*
 * Declares the asynchronous contract for restaurants. It covers admin and customer listing,
 * settings, images, allowed-restaurant links, schedules, zone lookup by a Point, rating and price
 * aggregates, and integration sync settings. GetRestaurantsAsync has three overloads: admin
 * paging, customer filtering and lookup by a set of ids. The argument types decide which overload
 * is called.
 */
using telmeRex.Models.AllowedRestaurant.Admin;
using telmeRex.Models.Restaurant.Admin;
using telmeRex.Models.Restaurant.Common;
using telmeRex.Models.Restaurant.Customer;
using telmeRex.Models.Schedule.Admin;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;
using NetTopologySuite.Geometries;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface IRestaurantRepository
{
    Task<PagedList<AdminRestaurantDto>> GetRestaurantsAsync(int page, int count, Guid? brandId, string? search);

    /// <summary>
    /// This is the only listing that returns a nullable PagedList, so callers must handle a null
    /// result. userId is nullable as well.
    /// </summary>
    Task<PagedList<CommonRestaurantDto>?> GetAvailableRestaurantsAsync(
        int page, 
        int count,
        string? search,
        Guid? userId);

    /// <summary>
    /// tracking defaults to false here, as it does in the schedule lookup and the id-set overload
    /// of GetRestaurantsAsync.
    /// </summary>
    Task<Models.Restaurant> GetRestaurantAsync(Guid id, bool tracking = false);
    Task<CommonRestaurantDto> FindRestaurantDtoAsync(Guid id);
    Task<Models.Restaurant> CreateRestaurantAsync(AdminRestaurantCreateModel model);
    Task<bool> DeleteRestaurantAsync(Models.Restaurant restaurant);
    Task<Models.Restaurant> ChangeSettingsRestaurantAsync(Models.Restaurant restaurant, AdminRestaurantSettingsModel model);
    Task<bool> IsRestaurantExistAsync(Guid id);
    /// <summary>
    /// The caller passes in the current date and time, as it also does for
    /// GetRestaurantDetailsAsync.
    /// </summary>
    Task<PagedList<CustomerRestaurantDto>> GetRestaurantsAsync(CustomerRestaurantPageFilter filter, Guid organisationId, DateTime currentDateTime);
    Task<Zone> GetRestaurantZoneAsync(Guid restaurantId, Point point);
    Task<bool> IsRestaurantAllowedAsync(Guid organisationId, Guid restaurantId);
    Task<bool> IsRestaurantManagerAsync(Guid restaurantId, Guid userId);
    Task<bool> IsRestaurantsExistAsync(IEnumerable<Guid> ids);
    Task CreateAllowedRestaurantsAsync(AdminAllowedRestaurantCreateModel model);
    Task<bool> DeleteAllowedRestaurantsAsync(AdminAllowedRestaurantCreateModel model);
    Task<RestaurantImage> CreateRestaurantImageAsync(Guid restaurantId, string source);
    Task<Models.Restaurant[]> GetRestaurantsAsync(IEnumerable<Guid> ids, bool tracking = false);
    Task<IEnumerable<Models.Restaurant>> ChangeSettingsRestaurantsAsync(Models.Restaurant[] restaurants, AdminRestaurantsSettingsModel model);

    Task<CustomerRestaurantDetailsDto> GetRestaurantDetailsAsync(
        Guid id, 
        Point point, 
        DeliveryType deliveryType, 
        Guid organisationId,
        DateTime currentDateTime);

    /// <summary>
    /// The date bounds are nullable, while the daily time bounds are required TimeOnly values and
    /// days is an int array.
    /// </summary>
    Task<bool> IsScheduleIntersectionAsync(
        Guid restaurantId, DateTime? dateFrom, 
        DateTime? dateTo, TimeOnly timeFrom, 
        TimeOnly timeTo, int[] days);

    Task<RestaurantSchedule> CreateRestaurantScheduleAsync(Guid restaurantId, AdminRestaurantScheduleModel model);
    Task<RestaurantSchedule> GetRestaurantScheduleAsync(Guid id, bool tracking = false);
    Task<bool> DeleteRestaurantScheduleAsync(RestaurantSchedule schedule);
    Task<bool> IsInsideScheduleAsync(Guid restaurantId, DateTime dateTime);
    Task<List<Models.Restaurant>> GetActiveRestaurantsAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Both updaters take a lastUpdated cut-off and return an int. UpdateAveragePriceAsync also
    /// takes a dateFrom.
    /// </summary>
    Task<int> UpdateAverageRatingAsync(DateTime lastUpdated, CancellationToken ct = default);
    Task<int> UpdateAveragePriceAsync(DateTime lastUpdated, DateTime dateFrom, CancellationToken ct = default);

    /// <summary>
    /// The three Select*SyncSettingsAsync methods share one shape: each returns a read-only
    /// collection of IntegrationRestaurantSettings and takes an optional token.
    /// </summary>
    Task<IReadOnlyCollection<IntegrationRestaurantSettings>> SelectStopListSyncSettingsAsync(
        CancellationToken cancellationToken = default);

    Task<IReadOnlyCollection<IntegrationRestaurantSettings>> SelectZoneSyncSettingsAsync(
        CancellationToken cancellationToken = default);

    Task<IReadOnlyCollection<IntegrationRestaurantSettings>> SelectMenuSyncSettingsAsync(
        CancellationToken cancellationToken = default);

    Task<Models.Restaurant> UpdateLogoAsync(Models.Restaurant restaurant, string logo);
    Task<Models.Restaurant> UpdateBackgroundAsync(Models.Restaurant restaurant, string background);

    /// <summary>
    /// This returns a List, whereas the id-set overload of GetRestaurantsAsync returns an array and
    /// exposes tracking.
    /// </summary>
    Task<List<Models.Restaurant>> SelectRestaurantAsync(
        IEnumerable<Guid> restaurantIds,
        CancellationToken cancellationToken = default);
}
