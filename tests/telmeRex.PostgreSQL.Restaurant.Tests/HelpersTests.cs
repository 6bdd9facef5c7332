/*
 * Unit tests for the pure helpers and extensions: file naming, order preparation time and minimum
 * order sum, opening-hours checks and grouping of schedules per day for the customer view. None of
 * them touches the database, so they run without the shared fixture.
 */
using telmeRex.Models.Restaurant.Common;
using telmeRex.PostgreSQL.Restaurant.Extensions;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Tests;

public class HelpersTests
{
    /// <summary>
    /// Builds a schedule on whole hours for the given days; a non-null date makes it a dated
    /// schedule, which the grouping test treats differently from undated ones.
    /// </summary>
    private static RestaurantSchedule Schedule(int from, int to, DateTime? date, params int[] days) =>
        new() { Days = days, TimeFrom = new TimeOnly(from, 0), TimeTo = new TimeOnly(to, 0), DateFrom = date };

    [Fact]
    public void FileNameKeepsTheExtension()
    {
        var id = Guid.NewGuid();
        // Only the last extension of the source path survives: the directory and the rest of the
        // file name are dropped, and "jpg" is appended to the id and the given name.
        Assert.Equal($"{id}_logo.jpg", FileHelper.GetFileName(id, "logo", "a/my.photo.jpg"));
    }

    [Fact]
    public void OrdersGivePreparationMinutesAndCheckTheMinimumSum()
    {
        // Delivery orders take the zone's delivery time (40) and take-away orders take the
        // restaurant's take-away preparation time (15), so one order covers both branches by
        // flipping IsTakeAway.
        var order = new Order
        {
            Restaurant = new() { TakeAwaySettings = new CommonRestaurantTakeAwaySettings { TakeAwayPreparationTime = 15 } },
            Zone = new() { DeliveryTime = 40 },
            OrderPositions = [new() { Price = 100, Count = 2 }, new() { Price = 500, Count = 1, IsDeleted = true }]
        };
        Assert.Equal(40, order.GetPreparationMinutes());
        order.IsTakeAway = true;
        Assert.Equal(15, order.GetPreparationMinutes());

        // Sum across both orders: 100 × 2 from the first order, the deleted 500 position ignored,
        // plus 50 from the second, giving 250.
        var orders = new[] { order, new Order { OrderPositions = [new() { Price = 50, Count = 1 }] } };
        // The minimum is inclusive: a sum of exactly 250 passes, and one unit more fails.
        Assert.True(orders.IsValidMinOrdersSum(250));
        Assert.False(orders.IsValidMinOrdersSum(251));
    }

    [Fact]
    public void RestaurantIsOpenForCustomerOnlyWithinHoursTrimmedByPreparation()
    {
        // A single undated schedule from 10:00 to 18:00 on day 1, which matches the Monday used
        // below.
        var schedules = new[] { Schedule(10, 18, null, 1) };
        var monday = new DateTime(2026, 3, 2, 10, 30, 0, DateTimeKind.Utc);

        // At 10:30 a 30-minute preparation fits exactly inside the opening hours, while 31 minutes
        // does not.
        Assert.True(schedules.IsRestaurantOpenForCustomer(monday, 30));
        Assert.False(schedules.IsRestaurantOpenForCustomer(monday, 31));
        // At 17:30 a 31-minute preparation would end after the 18:00 closing, so the close is
        // trimmed by the preparation time too.
        Assert.False(schedules.IsRestaurantOpenForCustomer(monday.AddHours(7), 31));
        // On Tuesday there is no schedule at all, so even zero preparation time gives closed.
        Assert.False(schedules.IsRestaurantOpenForCustomer(monday.AddDays(1), 0));
    }

    [Fact]
    public void SchedulesAreGroupedPerDayWithDatedOnesWinning()
    {
        // The first schedule covers days 2 and 1, so it feeds both days; the dated one exists only
        // for day 2.
        var grouped = RestaurantScheduleHelper.GroupForCustomer(
            [Schedule(15, 20, null, 2, 1), Schedule(9, 12, null, 1), Schedule(12, 14, DateTime.UtcNow, 2)]).ToList();

        Assert.Equal(new[] { 1, 2 }, grouped.Select(x => x.Day));
        // Day 1 has only undated schedules, so both of its periods stay and come out ordered by
        // start hour (9, then 15).
        Assert.Equal(new[] { 9, 15 }, grouped[0].Periods.Select(x => x.TimeFrom.Hour));
        // On day 2 the dated 12:00 period replaces the undated 15:00–20:00 one instead of sitting
        // beside it.
        Assert.Equal(12, Assert.Single(grouped[1].Periods).TimeFrom.Hour);
    }
}
