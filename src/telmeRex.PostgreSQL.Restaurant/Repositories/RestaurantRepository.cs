/*
 * Reads and writes restaurants and their related rows (brands, zones, schedules, allow-lists,
 * images and delivery settings) through one EF Core context, for admin, customer, manager and
 * background sync callers. Rows are soft-deleted by setting IsDeleted, and most reads exclude such
 * rows. Listing methods build IQueryable pipelines, pass them through the mapper, filter and
 * sorter helpers, and page them with PagedList, so filtering and projection run in the database.
 * Update methods change entities they are given and then call SaveChangesAsync, which persists
 * those changes only if the context tracks the entities, as the getters do when tracking is true.
 * The sync methods instead run set-based ExecuteUpdateAsync statements.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using NetTopologySuite.Geometries;
using telmeRex.Models.AllowedRestaurant.Admin;
using telmeRex.Models.Common;
using telmeRex.Models.Restaurant.Admin;
using telmeRex.Models.Restaurant.Common;
using telmeRex.Models.Restaurant.Customer;
using telmeRex.Models.Schedule.Admin;
using telmeRex.PostgreSQL.Restaurant.Context;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Repositories
{
    public class RestaurantRepository : IRestaurantRepository
    {
        #region Props

        private readonly TelmeRexContext _context;

        /// <summary>
        /// Only UrlPath is read from these settings; it is passed to the mappers that build DTOs
        /// with image URLs.
        /// </summary>
        private readonly ImageSettings _settings;

        #endregion

        #region Constructors

        public RestaurantRepository(TelmeRexContext context, IOptions<ImageSettings> settings)
        {
            _context = context;
            // The options value is read once here and kept for the lifetime of the repository.
            _settings = settings.Value;
        }

        #endregion

        #region Restaurant

        public async Task<PagedList<AdminRestaurantDto>> GetRestaurantsAsync(int page, int count, Guid? brandId, string search)
        {
            var query = AdminMapper.MapRestaurantToAdminRestaurantDto(
                _context.Restaurant
                    .Include(x => x.Brand)
                    .Where(x => !x.IsDeleted), _settings.UrlPath);
            // The brand and search filters are applied to the projected DTOs after mapping, so
            // they use the DTO's Brand and Title members.
            if (brandId != null)
            {
                query = query.Where(x => x.Brand.Id == brandId);
            }
            if (!string.IsNullOrEmpty(search))
            {
                // Lower-casing both sides makes the match case-insensitive; a null or empty search
                // skips this filter.
                query = query.Where(x => x.Title.ToLower().Contains(search.ToLower()));
            }

            return await PagedList<AdminRestaurantDto>.CreateAsync(query, page, count);
        }

        public async Task<PagedList<CommonRestaurantDto>> GetAvailableRestaurantsAsync(int page, int count, string? search, Guid? userId)
        {
            var restaurants = _context.Restaurant
                .Where(x => !x.IsDeleted);

            // With a user id, only restaurants that have a manager link to that user's manager
            // record are kept; without one, every non-deleted restaurant is listed.
            if (userId.HasValue)
            {
                restaurants = restaurants.Where(r =>
                    r.RestaurantManagers.Any(rm => rm.Manager.UserId == userId.Value));
            }

            var query = CommonMapper.MapRestaurantToDto(restaurants);
            if (!string.IsNullOrEmpty(search))
            {
                query = query.Where(x => x.Title.ToLower().Contains(search.ToLower()));
            }

            return await PagedList<CommonRestaurantDto>.CreateAsync(query, page, count);
        }

        public async Task<Models.Restaurant> GetRestaurantAsync(Guid id, bool tracking = false)
        {
            var query = _context.Restaurant
                .Include(x => x.Brand)
                .AsQueryable();

            // SaveChangesAsync persists only entities the context tracks, so callers that will
            // change and save the returned restaurant pass tracking true.
            if (tracking)
            {
                query = query.AsTracking();
            }

            // Returns null when the id is unknown or the restaurant is soft-deleted, even though
            // the declared return type is not nullable.
            var restaurant = await query
                .FirstOrDefaultAsync(x => x.Id == id && x.IsDeleted == false);

            return restaurant;
        }

        public async Task<CommonRestaurantDto?> FindRestaurantDtoAsync(Guid id)
        {
            // Returns null when no non-deleted restaurant has this id.
            return await CommonMapper.MapRestaurantToDto(
                    _context.Restaurant
                        .Where(x => x.IsDeleted == false))
                .FirstOrDefaultAsync(x => x.Id == id);
        }

        public async Task<Models.Restaurant> CreateRestaurantAsync(AdminRestaurantCreateModel model)
        {
            var restaurant = new Models.Restaurant
            {
                BrandId = model.BrandId,
                Title = model.Title,
                Address = model.Address,
                HasDelivery = model.HasDelivery,
                IsActive = model.IsActive
            };

            _context.Add(restaurant);
            await _context.SaveChangesAsync();

            return restaurant;
        }

        public async Task<bool> DeleteRestaurantAsync(Models.Restaurant restaurant)
        {
            // This is a soft delete. The result is true only if the save wrote at least one row,
            // so an entity the context does not track gives false.
            restaurant.IsDeleted = true;
            restaurant.UpdatedAt = DateTime.UtcNow;

            var result = await _context.SaveChangesAsync();
            return result > 0;
        }

        public async Task<Models.Restaurant> ChangeSettingsRestaurantAsync(Models.Restaurant restaurant, AdminRestaurantSettingsModel model)
        {
            restaurant.UpdatedAt = DateTime.UtcNow;

            // Each null field in the model keeps the current value, which makes this a partial
            // update. For example, with HasDelivery null and IsActive false, only IsActive
            // changes.
            restaurant.Settings = model.Settings ?? restaurant.Settings;
            restaurant.HasDelivery = model.HasDelivery ?? restaurant.HasDelivery;
            restaurant.HasTakeAway = model.HasTakeAway ?? restaurant.HasTakeAway;
            restaurant.HasDiscount = model.HasDiscount ?? restaurant.HasDiscount;
            restaurant.HasGift = model.HasGift ?? restaurant.HasGift;
            restaurant.Kitchens = model.Kitchens ?? restaurant.Kitchens;
            restaurant.IsActive = model.IsActive ?? restaurant.IsActive;

            await _context.SaveChangesAsync();
            return restaurant;
        }

        public async Task<bool> IsRestaurantExistAsync(Guid id)
        {
            return await _context.Restaurant.AnyAsync(x => x.Id == id && x.IsDeleted == false);
        }

        #endregion

        #region Restaurants

        public async Task<PagedList<CustomerRestaurantDto>> GetRestaurantsAsync(
            CustomerRestaurantPageFilter filter,
            Guid organisationId,
            DateTime currentDateTime)
        {
            // NetTopologySuite points take x then y, so longitude comes first.
            var point = new Point(filter.Lng, filter.Lat);
            // The filter is applied first, then the sort, then the projection to DTOs, and paging
            // comes last, so each page is cut from the filtered and sorted set.
            var query = CustomerMapper.MapRestaurantToCustomerRestaurantDto(
                CustomerSorter.Sort(
                    CustomerFilter.Filter(
                        _context.Restaurant
                            .Include(x => x.Brand)
                            .Include(x => x.Zones)
                            .Include(x => x.RestaurantSchedules)
                            .Include(x => x.AllowedRestaurants),
                        filter, point, organisationId, currentDateTime),
                    filter.OrderBy, filter.DeliveryType, point),
                point, _settings.UrlPath, filter.DeliveryType);

            return await PagedList<CustomerRestaurantDto>.CreateAsync(query, filter.Page, filter.Count);
        }

        public async Task<Models.Zone?> GetRestaurantZoneAsync(Guid restaurantId, Point point)
        {
            // If several non-deleted zones of the restaurant contain the point, which one is
            // returned is not fixed, because the query has no ordering.
            return await _context.Zone.FirstOrDefaultAsync(x =>
                x.RestaurantId == restaurantId &&
                !x.IsDeleted &&
                x.Coordinates.Intersects(point));
        }

        public async Task<bool> IsRestaurantAllowedAsync(Guid organisationId, Guid restaurantId)
        {
            var allowedRestaurants = await _context.AllowedRestaurant
                .Where(x => x.OrganisationId == organisationId && !x.IsDeleted)
                .Select(x => new
                {
                    x.OrganisationId,
                    x.RestaurantId
                })
                .ToArrayAsync();

            // An organisation with no allow-list entries may use every restaurant. For example, an
            // organisation with no rows gets true for any restaurant, while one with rows for A
            // and B gets false for C.
            return allowedRestaurants.Length == 0 || allowedRestaurants.Any(x => x.RestaurantId == restaurantId);
        }

        public async Task<bool> IsRestaurantManagerAsync(Guid restaurantId, Guid userId)
        {
            // Both the manager record and the restaurant link must be non-deleted for the user to
            // count as a manager of the restaurant.
            var managers = await _context.Manager
                .Include(x => x.RestaurantManagers)
                .Where(x => x.UserId == userId && !x.IsDeleted)
                .SelectMany(x => x.RestaurantManagers)
                .Select(x => new
                {
                    x.RestaurantId,
                    x.IsDeleted,
                })
                .ToArrayAsync();

            return managers.Any(x => x.RestaurantId == restaurantId && !x.IsDeleted);
        }

        public async Task<bool> IsRestaurantsExistAsync(IEnumerable<Guid> ids)
        {
            // The ids are enumerated twice, once in the query and once by Count. Duplicate ids
            // give false, because [A, A] matches one row while Count is 2.
            return await _context.Restaurant
                .CountAsync(x => ids.Contains(x.Id) && !x.IsDeleted) == ids.Count();
        }

        #endregion

        #region AllowedRestaurant

        public async Task CreateAllowedRestaurantsAsync(AdminAllowedRestaurantCreateModel model)
        {
            // Existing non-deleted pairs are loaded for the given restaurants only, and the
            // organisation part of each pair is matched in memory below.
            var existed = await _context.AllowedRestaurant
                .Where(x => model.RestaurantsIds.Contains(x.RestaurantId) && !x.IsDeleted)
                .Select(x => new
                {
                    x.RestaurantId,
                    x.OrganisationId
                })
                .ToArrayAsync();

            // Every restaurant is paired with every organisation. For example, 2 restaurants and 3
            // organisations give 6 candidate pairs, and pairs that already exist are skipped.
            foreach (var restaurantId in model.RestaurantsIds)
            {
                foreach (var organizationId in model.OrganizationIds)
                {
                    if (!existed.Any(x => x.RestaurantId == restaurantId && x.OrganisationId == organizationId))
                    {
                        _context.AllowedRestaurant.Add(new AllowedRestaurant
                        {
                            OrganisationId = organizationId,
                            RestaurantId = restaurantId
                        });
                    }
                }
            }

            await _context.SaveChangesAsync();
        }

        public async Task<bool> DeleteAllowedRestaurantsAsync(AdminAllowedRestaurantCreateModel model)
        {
            // Rows matching any listed restaurant together with any listed organisation are
            // soft-deleted. AsTracking makes the flag changes visible to SaveChangesAsync, and the
            // result is false when no row matched.
            var allowedRestaurants = await _context.AllowedRestaurant
                .Where(x => model.RestaurantsIds.Contains(x.RestaurantId) && model.OrganizationIds.Contains(x.OrganisationId) && !x.IsDeleted)
                .AsTracking()
                .ToArrayAsync();

            foreach (var item in allowedRestaurants)
            {
                item.UpdatedAt = DateTime.UtcNow;
                item.IsDeleted = true;
            }

            return await _context.SaveChangesAsync() > 0;
        }

        #endregion

        #region Images

        public async Task<RestaurantImage> CreateRestaurantImageAsync(Guid restaurantId, string source)
        {
            var restaurantImage = new RestaurantImage()
            {
                Source = source,
                RestaurantId = restaurantId,
            };

            _context.RestaurantImage.Add(restaurantImage);
            await _context.SaveChangesAsync();

            return restaurantImage;
        }

        #endregion

        #region Consumers

        public async Task<Models.Restaurant[]> GetRestaurantsAsync(IEnumerable<Guid> ids, bool tracking = false)
        {
            // Ids with no matching non-deleted restaurant are absent from the result, and the
            // array has no defined order.
            var query = _context.Restaurant
                .Include(x => x.Brand)
                .AsQueryable();

            if (tracking)
            {
                query = query.AsTracking();
            }

            return await query
                .Where(x => ids.Contains(x.Id) && !x.IsDeleted)
                .ToArrayAsync();
        }

        #endregion

        #region Mega consumer

        public async Task<IEnumerable<Models.Restaurant>> ChangeSettingsRestaurantsAsync(
            Models.Restaurant[] restaurants, AdminRestaurantsSettingsModel model)
        {
            foreach (var restaurant in restaurants)
            {
                // The with expression gives each restaurant its own copy of the settings record,
                // so no two restaurants are assigned the same object instance.
                var settings = model.Settings != null
                    ? model.Settings with { }
                    : null;
                restaurant.UpdatedAt = DateTime.UtcNow;

                // As in the single-restaurant version, null fields keep each restaurant's current
                // value. One SaveChangesAsync call after the loop writes every change together.
                restaurant.Settings = settings ?? restaurant.Settings;
                restaurant.HasDelivery = model.HasDelivery ?? restaurant.HasDelivery;
                restaurant.HasTakeAway = model.HasTakeAway ?? restaurant.HasTakeAway;
                restaurant.HasDiscount = model.HasDiscount ?? restaurant.HasDiscount;
                restaurant.HasGift = model.HasGift ?? restaurant.HasGift;
                restaurant.Kitchens = model.Kitchens ?? restaurant.Kitchens;
                restaurant.IsActive = model.IsActive ?? restaurant.IsActive;
            }

            await _context.SaveChangesAsync();
            return restaurants;
        }

        #endregion

        #region RestaurantSchedule

        public Task<CustomerRestaurantDetailsDto?> GetRestaurantDetailsAsync(
            Guid id,
            NetTopologySuite.Geometries.Point point,
            DeliveryType deliveryType,
            Guid organisationId,
            DateTime currentDateTime)
        {
            // This uses the filter overload that takes a point and a delivery type. It returns
            // null when the restaurant is missing or does not pass the filter for this point,
            // organisation and time.
            return CustomerMapper.MapRestaurantToCustomerRestaurantDetailsDto(
                CustomerFilter.Filter(_context.Restaurant
                        .Include(x => x.Zones)
                        .Include(x => x.RestaurantSchedules)
                        .Include(x => x.AllowedRestaurants),
                    point, deliveryType, organisationId, currentDateTime)
                .Where(x => x.Id == id), point, _settings.UrlPath, deliveryType, currentDateTime).FirstOrDefaultAsync();
        }

        public async Task<bool> IsScheduleIntersectionAsync(
            Guid restaurantId,
            DateTime? dateFrom,
            DateTime? dateTo,
            TimeOnly timeFrom,
            TimeOnly timeTo,
            int[] days)
        {
            // An existing schedule conflicts when it shares at least one weekday, its date range
            // overlaps, and its time range overlaps. A missing date on either side counts as
            // open-ended.
            return await _context.RestaurantSchedule
                .AnyAsync(x => x.RestaurantId == restaurantId
                               && x.Days.Any(d => days.Contains(d))
                               && !x.IsDeleted
                               && (!x.DateFrom.HasValue || !dateTo.HasValue || x.DateFrom.Value.Date <= dateTo!.Value.Date)
                               && (!x.DateTo.HasValue || !dateFrom.HasValue || x.DateTo.Value.Date >= dateFrom!.Value.Date)
                               && x.TimeFrom < timeTo
                               && x.TimeTo > timeFrom);
        }

        public async Task<RestaurantSchedule> CreateRestaurantScheduleAsync(Guid restaurantId, AdminRestaurantScheduleModel model)
        {
            // No intersection check is made here; IsScheduleIntersectionAsync is the separate
            // query for that.
            var schedule = new RestaurantSchedule
            {
                RestaurantId = restaurantId,
                DateFrom = model.DateFrom,
                DateTo = model.DateTo,
                Days = model.Days,
                TimeFrom = model.TimeFrom,
                TimeTo = model.TimeTo
            };

            _context.RestaurantSchedule.Add(schedule);
            await _context.SaveChangesAsync();

            return schedule;
        }

        public async Task<RestaurantSchedule?> GetRestaurantScheduleAsync(Guid id, bool tracking = false)
        {
            var query = _context.RestaurantSchedule.AsQueryable();

            if (tracking)
                query = query.AsTracking();

            return await query.FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted);
        }

        public async Task<bool> DeleteRestaurantScheduleAsync(RestaurantSchedule schedule)
        {
            // This is a soft delete. The schedule must be tracked for the flag to be saved, and
            // the result is false if nothing was written.
            schedule.IsDeleted = true;
            return await _context.SaveChangesAsync() > 0;
        }

        public async Task<bool> IsInsideScheduleAsync(Guid restaurantId, DateTime dateTime)
        {
            // Seconds are dropped, so 12:30:45 is compared as 12:30.
            var time = new TimeOnly(dateTime.Hour, dateTime.Minute);

            // DayOfWeek is cast to an int from 0 for Sunday to 6 for Saturday, so Days must use
            // that numbering. Both time bounds are inclusive: at 14:00, a schedule ending at 14:00
            // still matches.
            return await _context.RestaurantSchedule
                .AnyAsync(x => x.RestaurantId == restaurantId
                               && x.Days.Contains((int)dateTime.DayOfWeek)
                               && !x.IsDeleted
                               && (!x.DateFrom.HasValue || x.DateFrom.Value.Date <= dateTime.Date)
                               && (!x.DateTo.HasValue || x.DateTo.Value.Date >= dateTime.Date)
                               && x.TimeFrom <= time
                               && x.TimeTo >= time);
        }

        #endregion
        
        #region Sync

        public async Task<List<Models.Restaurant>> GetActiveRestaurantsAsync(CancellationToken cancellationToken = default)
        {
            // These are returned tracked, so the sync code can change them and save through this
            // context.
            var restaurants = await _context.Restaurant
                .AsTracking()
                .Where(x => x.IsActive && !x.IsDeleted)
                .ToListAsync(cancellationToken);

            return restaurants;
        }

        /// <summary>
        /// ExecuteUpdateAsync runs one SQL UPDATE without loading or tracking entities, and returns
        /// the number of rows changed. Only restaurants with a rating created or updated since
        /// lastUpdated are touched, but their average is recomputed from all of their ratings.
        /// </summary>
        public Task<int> UpdateAverageRatingAsync(DateTime lastUpdated, CancellationToken ct = default)
        {
            return _context.Restaurant
                .Where(x => x.Ratings.Any(r => r.CreatedAt >= lastUpdated || r.UpdatedAt >= lastUpdated))
                .ExecuteUpdateAsync(x => x
                    .SetProperty(r => r.AvgRating, r => (float)_context.Rating.Where(v => v.RestaurantId == r.Id).Average(v => v.Value)), ct);
        }

        public Task<int> UpdateAveragePriceAsync(DateTime lastUpdated, DateTime dateFrom, CancellationToken ct = default)
        {
            // This menu query is not run here. It is composed into the update below as a subquery.
            var menus = _context.Menu
                .Where(m => !m.IsDeleted && m.IsActive && m.DateFrom <= dateFrom && (m.DateTo == null || m.DateTo > dateFrom));

            // A restaurant is recalculated when any of its menus, categories, dish-category links
            // or dishes changed since lastUpdated.
            return _context.Restaurant
                .Where(r => _context.Menu.Where(m => m.RestaurantId == r.Id)
                    .Any(m => m.UpdatedAt >= lastUpdated
                              || m.Categories.Any(c => c.UpdatedAt >= lastUpdated
                                  || c.DishCategories.Any(dc => dc.UpdatedAt >= lastUpdated || dc.Dish.UpdatedAt >= lastUpdated))))
                .ExecuteUpdateAsync(x => x
                    .SetProperty(r => r.AvgPrice, r => (int)Math.Round(_context.Dish
                        .Where(d => !d.IsDeleted && !d.IsHidden && !d.IsAddition
                                    && d.DishCategories.Any(dc => !dc.IsDeleted && !dc.Category.IsDeleted
                                        && dc.Category.MenuId == menus
                                            .Where(m => m.RestaurantId == r.Id)
                                            .OrderByDescending(m => m.DateFrom)
                                            .Select(m => m.Id)
                                            .FirstOrDefault()))
                        .Average(d => (double?)d.Price) ?? 0)), ct);
        }

        public async Task<IReadOnlyCollection<IntegrationRestaurantSettings>> SelectStopListSyncSettingsAsync(CancellationToken cancellationToken = default)
        {
            // The three Select*SyncSettings methods differ only in which API flag they require
            // before the shared grouping.
            return await SelectSyncSettingsAsync(
                _context.DeliverySettings
                    .Where(r => r.HasStopListApi),
                cancellationToken
            );
        }

        public async Task<IReadOnlyCollection<IntegrationRestaurantSettings>> SelectZoneSyncSettingsAsync(CancellationToken cancellationToken = default)
        {
            return await SelectSyncSettingsAsync(
                _context.DeliverySettings
                    .Where(r => r.HasZonesApi),
                cancellationToken
            );
        }

        public async Task<IReadOnlyCollection<IntegrationRestaurantSettings>> SelectMenuSyncSettingsAsync(CancellationToken cancellationToken = default)
        {
            return await SelectSyncSettingsAsync(
                _context.DeliverySettings
                    .Where(r => r.HasMenuApi),
                cancellationToken
            );
        }

        private static async Task<IReadOnlyCollection<IntegrationRestaurantSettings>> SelectSyncSettingsAsync(
            IQueryable<DeliverySettings> query,
            CancellationToken cancellationToken = default
        )
        {
            // Only active, non-deleted restaurants are included, grouped by integration type with
            // one result per type. Each group's Settings comes from its first row, so a group
            // carries one settings object even when its restaurants' rows hold different values.
            var settings = await query
                .Where(x => !x.Restaurant.IsDeleted && x.Restaurant.IsActive)
                .GroupBy(x => x.ApiDeliverySettings.IntegrationType)
                .Select(gr => new IntegrationRestaurantSettings
                {
                    IntegrationType = gr.Key,
                    RestaurantIds = gr.Select(x => x.RestaurantId).ToList(),
                    Settings = gr.FirstOrDefault().ApiDeliverySettings,
                })
                .ToArrayAsync(cancellationToken);

            return settings;
        }

        #endregion

        #region Integrations

        public async Task<Models.Restaurant> UpdateLogoAsync(Models.Restaurant restaurant, string logo)
        {
            // The restaurant must be tracked for this change and the UpdatedAt stamp to be saved.
            // The same applies to UpdateBackgroundAsync.
            restaurant.Logo = logo;
            restaurant.UpdatedAt = DateTime.UtcNow;

            await _context.SaveChangesAsync();
            return restaurant;
        }

        public async Task<Models.Restaurant> UpdateBackgroundAsync(Models.Restaurant restaurant, string background)
        {
            restaurant.Background = background;
            restaurant.UpdatedAt = DateTime.UtcNow;

            await _context.SaveChangesAsync();
            return restaurant;
        }

        /// <summary>
        /// Unlike most reads here, this one applies no IsDeleted filter, so soft-deleted
        /// restaurants with these ids are returned too, with their delivery settings loaded.
        /// </summary>
        public Task<List<Models.Restaurant>> SelectRestaurantAsync(
            IEnumerable<Guid> restaurantIds,
            CancellationToken cancellationToken = default
        ) =>
            _context.Restaurant
                .Include(x => x.DeliverySettings)
                .Where(x => restaurantIds.Contains(x.Id))
                .ToListAsync(cancellationToken);

        #endregion
    }
}
