/*
 * Narrows an Entity Framework Core restaurant query to the restaurants a customer can order from
 * right now. Both public Filter overloads first apply BaseFilter, for active, non-deleted
 * restaurants with a started menu that pass the organisation check. They then apply
 * DeliveryTypeFilter, which checks delivery zones or take-away distance together with today's
 * schedule. Only the page overload then adds UserFilter for the customer's optional criteria. Each
 * step only appends Where clauses, so the database runs a single composed query when the caller
 * enumerates the result.
 */
using Microsoft.EntityFrameworkCore;
using telmeRex.Models.Restaurant.Common;
using telmeRex.Models.Restaurant.Customer;
using telmeRex.PostgreSQL.Restaurant.Models;
using NetTopologySuite.Geometries;
using System;
using System.Linq;
using System.Reflection.Emit;
using static Microsoft.EntityFrameworkCore.DbLoggerCategory;

namespace telmeRex.PostgreSQL.Restaurant.Helpers
{
    public static class CustomerFilter
    {
        public static IQueryable<Models.Restaurant> Filter(this IQueryable<Models.Restaurant> query, CustomerRestaurantPageFilter filter, Point point, Guid organisationId, DateTime currentDateTime)
        {
            // The organisation check runs on the query that already holds the active-menu
            // condition.
            query = query.BaseFilter(organisationId, currentDateTime);

            query = query.DeliveryTypeFilter(filter.DeliveryType, point, currentDateTime);

            return query.UserFilter(filter);
        }

        public static IQueryable<Models.Restaurant> Filter(this IQueryable<Models.Restaurant> query, Point point, DeliveryType deliveryType, Guid organisationId, DateTime currentDateTime)
        {
            query = query.BaseFilter(organisationId, currentDateTime);

            return query.DeliveryTypeFilter(deliveryType, point, currentDateTime);
        }

        private static IQueryable<Models.Restaurant> BaseFilter(this IQueryable<Models.Restaurant> query, Guid organisationId, DateTime currentDateTime)
        {
            query = query.Where(x => x.IsActive
                                        && !x.IsDeleted
                                        && x.Menus.Any(m => !m.IsDeleted && m.IsActive && m.DateFrom < currentDateTime));

            // Calling Any here returns a bool, so a separate database query runs at this point
            // rather than at enumeration.
            var anyAllowedForOrg = query.SelectMany(r => r.AllowedRestaurants)
                .Any(ar => ar.OrganisationId == organisationId && !ar.IsDeleted);

            // If no remaining restaurant has a non-deleted allow entry for this organisation, all
            // are kept; otherwise only the restaurants that have such an entry pass.
            query = query.Where(r =>
                !anyAllowedForOrg
                || r.AllowedRestaurants.Any(ar => ar.OrganisationId == organisationId && !ar.IsDeleted));

            return query;
        }

        private static IQueryable<Models.Restaurant> DeliveryTypeFilter(this IQueryable<Models.Restaurant> query, DeliveryType deliveryType, Point point, DateTime currentDateTime)
        {
            // Any value other than TakeAway takes the delivery path.
            return deliveryType == DeliveryType.TakeAway
                ? query.TakeAwayFilter(point, currentDateTime)
                : query.DeliveryFilter(point, currentDateTime);
        }

        private static IQueryable<Models.Restaurant> DeliveryFilter(this IQueryable<Models.Restaurant> query, Point point, DateTime currentDateTime)
        {
            // Seconds are dropped, so 14:05:59 is compared as 14:05.
            var time = new TimeOnly(currentDateTime.Hour, currentDateTime.Minute);

            // The point must lie in a non-deleted zone with a positive delivery time, and that
            // zone's delivery time sets how early the schedule closes for orders.
            return query.Where(x => x.HasDelivery
                    && x.Zones.Any(z =>
                        !z.IsDeleted
                        && z.DeliveryTime > 0
                        && z.Coordinates.Intersects(point)
                        && x.RestaurantSchedules.Any(s =>
                            s.Days.Contains(((int)currentDateTime.DayOfWeek))
                            && !s.IsDeleted
                            && (!s.DateFrom.HasValue || s.DateFrom.Value.Date <= currentDateTime.Date)
                            && (!s.DateTo.HasValue || s.DateTo.Value.Date >= currentDateTime.Date)
                            && s.TimeFrom <= time
                            && s.TimeTo.AddMinutes(-z.DeliveryTime) >= time)));
        }

        private static IQueryable<Models.Restaurant> TakeAwayFilter(this IQueryable<Models.Restaurant> query, Point point, DateTime currentDateTime)
        {
            var time = new TimeOnly(currentDateTime.Hour, currentDateTime.Minute);

            return query.Where(x => x.HasTakeAway
                    && x.TakeAwaySettings.TakeAwayPreparationTime > 0
                    && x.TakeAwayPoint.IsWithinDistance(point, 2000)
                    && x.RestaurantSchedules.Any(s =>
                        s.Days.Contains(((int)currentDateTime.DayOfWeek))
                        && !s.IsDeleted
                        && (!s.DateFrom.HasValue || s.DateFrom.Value.Date <= currentDateTime.Date)
                        && (!s.DateTo.HasValue || s.DateTo.Value.Date >= currentDateTime.Date)
                        && s.TimeFrom <= time
                        && s.TimeTo.AddMinutes(-x.TakeAwaySettings.TakeAwayPreparationTime) >= time));
        }

        private static IQueryable<Models.Restaurant> UserFilter(this IQueryable<Models.Restaurant> query, CustomerRestaurantPageFilter filter)
        {
            // Empty lists and null values switch off their criterion. Rating and price bounds are
            // inclusive, and the search is a case-insensitive substring match on Title.
            query = query.Where(x => (!filter.Categories.Any() || x.Menus.Any(m => !m.IsDeleted
                                                                        && m.Categories.Any(c => !c.IsDeleted && filter.Categories.Contains(c.Id))))
                                && (!filter.Kitchens.Any() || x.Kitchens.Any(k => filter.Kitchens.Contains(k)))
                                && (!filter.RatingMin.HasValue || x.AvgRating >= filter.RatingMin.Value)
                                && (!filter.RatingMax.HasValue || x.AvgRating <= filter.RatingMax.Value)
                                && (!filter.PriceMin.HasValue || x.AvgPrice >= filter.PriceMin.Value)
                                && (!filter.PriceMax.HasValue || x.AvgPrice <= filter.PriceMax.Value)
                                && (!filter.HasGift.HasValue || x.HasGift == filter.HasGift.Value)
                                && (!filter.HasDiscount.HasValue || x.HasDiscount == filter.HasDiscount.Value)
                                && (string.IsNullOrEmpty(filter.Search) || x.Title.ToLower().Contains(filter.Search.ToLower()))
            );

            return query;
        }
    }
}
