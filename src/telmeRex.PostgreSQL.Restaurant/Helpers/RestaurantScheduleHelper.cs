/*
 * Builds one customer schedule per day from restaurant schedules, with periods sorted by start
 * time and days in order.
 */
using telmeRex.Models.Restaurant.Customer;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Helpers;

public static class RestaurantScheduleHelper
{
    public static IEnumerable<CustomerRestaurantScheduleDto> GroupForCustomer(IEnumerable<RestaurantSchedule> schedules)
    {
        // Flattens each schedule into one entry per listed day, then regroups by day.
        return schedules
            .SelectMany(x => x.Days, (x, d) => new
            {
               x,
               d
            })
            .GroupBy(x => x.d, x => x.x)
            .Select(sg =>
            {
                // For each day, schedules with a DateFrom replace undated ones: MaxBy over the
                // bool key prefers true, falling back to the undated group only when no dated
                // schedule exists.
                var periods = sg
                    .GroupBy(x => x.DateFrom.HasValue)
                    .MaxBy(x => x.Key)!
                    .Select(x => new CustomerSchedulePeriod
                    {
                        TimeFrom = x.TimeFrom,
                        TimeTo = x.TimeTo
                    })
                    .OrderBy(x => x.TimeFrom)
                    .ToList();

                return new 
                {
                    sg,
                    periods
                };
            })
            .Select(b => new CustomerRestaurantScheduleDto
            {
                Day = b.sg.Key,
                Periods = b.periods
            })
            .OrderBy(x => x.Day);
    }
}
