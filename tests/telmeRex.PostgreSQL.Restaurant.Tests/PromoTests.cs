/*
 * Runs the promo repository against the shared test database. The first test takes one promo
 * request through several steps: creation for two restaurants, filtered and paged listing, an
 * update that also adds a schedule, and deletion. It reads the result back through the list after
 * each step. The second test seeds promos directly and checks when HasManyIntersections reports an
 * overlap. Each test seeds its own restaurants and filters by their ids, so rows left by other
 * tests do not change its counts.
 */
using Microsoft.Extensions.Logging.Abstractions;
using telmeRex.Models.Promo.Common;
using telmeRex.Models.Promo.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.PostgreSQL.Restaurant.Repositories;

namespace telmeRex.PostgreSQL.Restaurant.Tests;

[Collection(DbCollection.Name)]
public class PromoTests(DbFixture fixture)
{
    /// <summary>
    /// Captured once for the class, so every date offset in both tests is measured from the same
    /// instant.
    /// </summary>
    private static readonly DateTime Now = DateTime.UtcNow;

    [Fact]
    public async Task PromosAreCreatedListedUpdatedAndDeleted()
    {
        await using var context = fixture.CreateContext();
        var first = await Seed.RestaurantAsync(context);
        var second = await Seed.RestaurantAsync(context);
        var userId = Guid.NewGuid();
        // The manager is linked to both seeded restaurants, and its user id goes into the list
        // filter below. The username is built from that id, so each run gets a distinct one.
        context.Add(new Manager { UserId = userId, Username = "m" + userId, Password = "p", FirstName = "F", LastName = "L",
            RestaurantManagers = { new RestaurantManager { RestaurantId = first.Id }, new RestaurantManager { RestaurantId = second.Id } } });
        await context.SaveChangesAsync();
        var repository = new PromoRepository(context, NullLogger<PromoRepository>.Instance);

        // One create call with two restaurant ids yields one promo per restaurant, which is why
        // the listing below reports totals of 2.
        Assert.True(await repository.CreatePromoAsync(new RestaurantPromoCreateModel
        {
            RestaurantIds = [first.Id, second.Id], DateFrom = Now.AddDays(-1), PeriodMode = PeriodMode.Permanent,
            Type = (PromoType)1, TypeData = new PromoTypeData(), ConditionData = new PromoConditionData { MinOrderSum = 500 },
            ProductTypes = [(ProductType)2, (ProductType)3]
        }));
        var filter = new RestaurantPromoFilter
        {
            UserId = userId, RestaurantIds = [first.Id, second.Id], IsActual = true, From = Now, To = Now.AddDays(7),
            PromoTypes = [1], ProductTypes = [3], UsePagination = true, Page = 1, Count = 1
        };
        var page = await repository.GetPromosAsync(filter);

        // With Count 1 on page 1, only one item comes back, while Total and AllTotal still count
        // both matching promos.
        Assert.Equal((1, 2, 2), (page.Items.Count(), page.Total, page.AllTotal));
        filter.UsePagination = false;
        // Ordering by the boolean puts false first, so the first restaurant's promo lands at index
        // 0.
        var dtos = (await repository.GetPromosAsync(filter)).Items.OrderBy(x => x.RestaurantId == second.Id).ToList();
        Assert.Equal([first.Title, second.Title], dtos.Select(x => x.RestaurantName));
        Assert.All(dtos, x => Assert.Equal(("Tverskaya 1", 500, true, "2,3"),
            (x.RestaurantAddress, x.ConditionData.MinOrderSum, x.IsActive, string.Join(",", x.ProductTypes.Cast<int>()))));
        var dto = dtos[0];

        // Loaded with tracking so that the schedule added next is saved together with the update,
        // as the Schedule assertion below confirms.
        var promo = await repository.GetPromoAsync(dto.Id, tracking: true);
        promo.PromoSchedules.Add(new PromoSchedule { Days = [1, 2], TimeFrom = new TimeOnly(10, 0), TimeTo = new TimeOnly(12, 0) });
        await repository.UpdatePromoAsync(promo, new RestaurantPromoUpdateModel
        {
            DateFrom = Now.AddDays(-2), DateTo = Now.AddDays(3), PeriodMode = PeriodMode.Period, Type = (PromoType)2,
            TypeData = new PromoTypeData(), MinOrderSum = 700, ProductTypes = [(ProductType)4]
        });

        // The updated period runs from two days back to three days ahead. A From five days ahead
        // therefore finds nothing, while a From one day ahead finds the promo.
        filter = new RestaurantPromoFilter { RestaurantId = dto.RestaurantId, From = Now.AddDays(5) };
        Assert.Empty((await repository.GetPromosAsync(filter)).Items);
        filter.From = Now.AddDays(1);
        var updated = (await repository.GetPromosAsync(filter)).Items.Single();
        Assert.Equal((700, (PromoType)2, "1,2"), (updated.ConditionData.MinOrderSum, updated.Type, string.Join(",", updated.Schedule.Single().Days)));

        // After deletion the single lookup returns null. The list with IsActual false still
        // returns the row, flagged deleted and inactive, with no schedule left.
        Assert.True(await repository.DeletePromoAsync(promo));
        Assert.Null(await repository.GetPromoAsync(dto.Id, tracking: false));
        filter.IsActual = false;
        updated = (await repository.GetPromosAsync(filter)).Items.Single();
        Assert.Equal((true, false), (updated.IsDeleted, updated.IsActive));
        Assert.Empty(updated.Schedule);
    }

    [Fact]
    public async Task IntersectionsCountOtherLivePromosOfTheRestaurant()
    {
        await using var context = fixture.CreateContext();
        var restaurant = await Seed.RestaurantAsync(context);
        // The four promos are a permanent one from five days back, a period around now, a period
        // from day 20 to day 30, and a deleted copy of the second. Against now to tomorrow the
        // first two overlap, so the plain call is true. Excluding the first leaves one overlap and
        // gives false, so one is not enough and the deleted promo does not count. With null bounds
        // every live promo counts, so excluding the second still leaves two. Days 10 to 11 meet
        // only the permanent promo.
        var promos = new[]
        {
            new Promo { PeriodMode = PeriodMode.Permanent, DateFrom = Now.AddDays(-5) },
            new Promo { PeriodMode = PeriodMode.Period, DateFrom = Now.AddDays(-5), DateTo = Now.AddDays(5) },
            new Promo { PeriodMode = PeriodMode.Period, DateFrom = Now.AddDays(20), DateTo = Now.AddDays(30) },
            new Promo { PeriodMode = PeriodMode.Period, DateFrom = Now.AddDays(-5), DateTo = Now.AddDays(5), IsDeleted = true }
        };
        foreach (var promo in promos)
        {
            promo.RestaurantId = restaurant.Id;
            promo.ProductTypes = [];
        }

        context.AddRange(promos);
        await context.SaveChangesAsync();
        var repository = new PromoRepository(context, NullLogger<PromoRepository>.Instance);

        Assert.True(await repository.HasManyIntersections(restaurant.Id, Now, Now.AddDays(1)));
        Assert.False(await repository.HasManyIntersections(restaurant.Id, Now, Now.AddDays(1), promos[0].Id));
        Assert.True(await repository.HasManyIntersections(restaurant.Id, null, null, promos[1].Id));
        Assert.False(await repository.HasManyIntersections(restaurant.Id, Now.AddDays(10), Now.AddDays(11)));
    }
}
