/*
 * Decides whether an order time falls inside any active restaurant schedule, leaving room for
 * preparation at both ends.
 */
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Extensions;

public static class RestaurantScheduleExtensions
{
    public static bool IsRestaurantOpenForCustomer(this IEnumerable<RestaurantSchedule> schedules, DateTime orderDate,
        int preparationMinutes)
    {
        // Seconds are dropped, so 10:29:59 compares as 10:29.
        TimeOnly time = new(orderDate.Hour, orderDate.Minute);

        // Days are matched by DayOfWeek numbers, with Sunday as 0. With hours 10:00–22:00 and 30
        // preparation minutes, accepted times run from 10:30 to 21:30.
        return schedules.Any(x =>
            x.Days.Contains((int)orderDate.DayOfWeek)
            && !x.IsDeleted
            && (!x.DateFrom.HasValue || x.DateFrom.Value.Date <= orderDate.Date)
            && (!x.DateTo.HasValue || x.DateTo.Value.Date >= orderDate.Date)
            && x.TimeFrom.AddMinutes(preparationMinutes) <= time
            && x.TimeTo.AddMinutes(-preparationMinutes) >= time);
    }
}
