/*
 * Integration tests for the customer restaurant catalogue in delivery and take-away mode. Each
 * restaurant gets a tagged title, a 10:00–12:30 schedule on all days, square zones around the
 * search point and a one-dish menu. All queries run at a fixed Now inside that schedule. Listing
 * goes through ListAsync, which searches for the tag so rows from other tests never appear.
 */
using NetTopologySuite.Geometries;
using telmeRex.Models.Restaurant.Common;
using telmeRex.Models.Restaurant.Customer;
using telmeRex.PostgreSQL.Restaurant.Context;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.PostgreSQL.Restaurant.Repositories;

namespace telmeRex.PostgreSQL.Restaurant.Tests;

[Collection(DbCollection.Name)]
public class CatalogueTests(DbFixture fixture)
{
    /// <summary>
    /// Tomorrow at 12:00 UTC, half an hour before the seeded 12:30 close; the zones' TimeFrom and
    /// TimeTo are set to it as well.
    /// </summary>
    private static readonly DateTime Now = DateTime.UtcNow.Date.AddDays(1).AddHours(12);
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own tag.
    /// </summary>
    private readonly string _tag = Guid.NewGuid().ToString("N");

    [Fact]
    public async Task DeliveryListsOpenAllowedRestaurantsWhoseZoneHoldsThePoint()
    {
        await using var context = fixture.CreateContext();
        var org = Guid.NewGuid();
        // Both of a's zones hold the point; the listing reports 30 and 700, the values of its (30,
        // 700) zone.
        var best = (await RestaurantAsync(context, "a", 0, null, (40, 500), (30, 700))).R;
        // b's square is shifted a whole degree east, so the point at longitude 37.6 lies outside
        // it and b never appears.
        await RestaurantAsync(context, "b", 1, null, (30, 100));
        var notAllowed = (await RestaurantAsync(context, "c", 0, null, (30, 100))).R;
        // d's 31-minute zone is one minute more than the 30 between Now and the 12:30 close. d is
        // missing from both listings, and its details come back null.
        var closed = (await RestaurantAsync(context, "d", 0, null, (31, 100))).R;
        // Only best is linked to org, so org's listing holds best alone, while an unlinked
        // organisation sees best and c.
        context.Add(new AllowedRestaurant { OrganisationId = org, RestaurantId = best.Id });
        await context.SaveChangesAsync();
        var repository = new RestaurantRepository(context, DbFixture.Images);
        // Point takes longitude first, then latitude, matching the filter's Lng 37.6 and Lat
        // 55.75.
        var point = new Point(37.6, 55.75);

        var listed = await ListAsync(repository, DeliveryType.Delivery, null, org);
        var other = await ListAsync(repository, DeliveryType.Delivery, null, Guid.NewGuid());
        var details = await repository.GetRestaurantDetailsAsync(best.Id, point, DeliveryType.Delivery, org, Now);

        var dto = Assert.Single(listed);
        Assert.Equal(best.Id, dto.Id);
        Assert.Equal((30, 700), (dto.MinDeliveryTime, dto.MinOrderSum));
        // The one schedule row covering seven days comes back as seven day entries, the first with
        // a single period starting at 10:00.
        Assert.Equal(7, dto.Schedule.Count());
        Assert.Equal(new TimeOnly(10, 0), dto.Schedule.First().Periods.Single().TimeFrom);
        // Without links, both restaurants whose zone holds the point and fits before closing are
        // listed.
        Assert.Equal(new[] { best.Id, notAllowed.Id }.Order(), other.Select(x => x.Id).Order());
        Assert.Equal(("LLC", 30, 700, 7), (details!.LegalName, details.MinDeliveryTime, details.MinOrderSum, details.Schedule.Count()));
        Assert.Null(await repository.GetRestaurantDetailsAsync(closed.Id, point, DeliveryType.Delivery, org, Now));
        Assert.Equal(best.Id, (await repository.GetRestaurantZoneAsync(best.Id, point))!.RestaurantId);
        // Longitude 38 lies outside the square's 37.55–37.65 span, so no zone is returned.
        Assert.Null(await repository.GetRestaurantZoneAsync(best.Id, new Point(38, 55.75)));
    }

    [Fact]
    public async Task TakeAwayListsOpenRestaurantsWithin2KmNearestFirst()
    {
        await using var context = fixture.CreateContext();
        // Take-away points lie 0.005°, 0.01° and 0.03° of latitude north of the customer, about
        // 0.56, 1.1 and 3.3 km, so only the first two fall within 2 km.
        var near = (await RestaurantAsync(context, "a", 0, r => (r.HasTakeAway, r.TakeAwayPoint) = (true, new Point(37.6, 55.755)))).R;
        var far = (await RestaurantAsync(context, "b", 0, r => (r.HasTakeAway, r.TakeAwayPoint) = (true, new Point(37.6, 55.76)))).R;
        await RestaurantAsync(context, "c", 0, r => (r.HasTakeAway, r.TakeAwayPoint) = (true, new Point(37.6, 55.78)));
        // d sets only a 31-minute preparation time, one more than the minutes left before the
        // 12:30 close.
        await RestaurantAsync(context, "d", 0, r => (r.HasTakeAway, r.TakeAwaySettings.TakeAwayPreparationTime) = (true, 31));

        var listed = await ListAsync(new RestaurantRepository(context, DbFixture.Images), DeliveryType.TakeAway, null, Guid.NewGuid());

        // Nearest first: near before far, with c and d absent.
        Assert.Equal([near.Id, far.Id], listed.Select(x => x.Id));
        // Neither value is set in this file; they come from the seeded take-away defaults.
        Assert.Equal((15, 300), (listed[0].MinDeliveryTime, listed[0].MinOrderSum));
    }

    [Fact]
    public async Task UserFiltersAndSortOrdersHold()
    {
        await using var context = fixture.CreateContext();
        // p, q and r have zones of 30, 20 and 10 minutes, prices of 100, 300 and 200 and ratings
        // of 5, 4 and 3, so each sort yields a different order.
        var p = (await RestaurantAsync(context, "p", 0, r => (r.AvgPrice, r.AvgRating, r.HasDiscount) = (100, 5, true), (30, 100))).R;
        var (q, category) = await RestaurantAsync(context, "q", 0, r => (r.AvgPrice, r.AvgRating, r.HasGift) = (300, 4, true), (20, 100));
        var r = (await RestaurantAsync(context, "r", 0, r => (r.AvgPrice, r.AvgRating, r.Kitchens) = (200, 3, [7]), (10, 100))).R;
        var repository = new RestaurantRepository(context, DbFixture.Images);
        async Task<Guid[]> Ids(string? orderBy, Action<CustomerRestaurantPageFilter>? configure = null) =>
            (await ListAsync(repository, DeliveryType.Delivery, orderBy, Guid.NewGuid(), configure)).Select(x => x.Id).ToArray();

        // With no orderBy, the list follows zone delivery time: r 10, q 20, p 30.
        Assert.Equal([r.Id, q.Id, p.Id], await Ids(null));
        // cheap sorts AvgPrice up (100, 200, 300), expensive sorts it down, and top sorts
        // AvgRating down (5, 4, 3).
        Assert.Equal([p.Id, r.Id, q.Id], await Ids("cheap"));
        Assert.Equal([q.Id, r.Id, p.Id], await Ids("expensive"));
        Assert.Equal([p.Id, q.Id, r.Id], await Ids("top"));
        // The price range 150–250 keeps only r's 200; the rating range 3.5–4.5 keeps only q's 4.
        Assert.Equal([r.Id], await Ids(null, f => (f.PriceMin, f.PriceMax) = (150, 250)));
        Assert.Equal([q.Id], await Ids(null, f => (f.RatingMin, f.RatingMax) = (3.5f, 4.5f)));
        Assert.Equal([q.Id], await Ids(null, f => f.HasGift = true));
        Assert.Equal([p.Id], await Ids(null, f => f.HasDiscount = true));
        Assert.Equal([r.Id], await Ids(null, f => f.Kitchens.Add(7)));
        // q's menu category is the only one passed, so only q remains.
        Assert.Equal([q.Id], await Ids(null, f => f.Categories.Add(category)));
        // The full lower-case title narrows the list to p, while the default search for the
        // upper-cased tag matched all three, so matching ignores case.
        Assert.Equal([p.Id], await Ids(null, f => f.Search = "p" + _tag));
    }

    private async Task<List<CustomerRestaurantDto>> ListAsync(RestaurantRepository repository, DeliveryType type,
        string? orderBy, Guid org, Action<CustomerRestaurantPageFilter>? configure = null)
    {
        // Lat and Lng sit at the centre of the unshifted zone squares, and Count 50 fits every
        // seeded row on one page.
        var filter = new CustomerRestaurantPageFilter
        {
            Lat = 55.75, Lng = 37.6, DeliveryType = type, OrderBy = orderBy!, Search = _tag.ToUpper(), Page = 1, Count = 50
        };
        configure?.Invoke(filter);
        return (await repository.GetRestaurantsAsync(filter, org, Now)).Items.ToList();
    }

    /// <summary>
    /// Seeds one restaurant with the tagged title, the 10:00–12:30 schedule on all seven days, and
    /// one zone per (Time, Sum) pair, each a square reaching 0.05° each way from (37.6 + shift,
    /// 55.75). Returns it together with the category of its one-dish menu.
    /// </summary>
    private async Task<(Models.Restaurant R, Guid Category)> RestaurantAsync(TelmeRexContext context, string title,
        double shift, Action<Models.Restaurant>? configure, params (int Time, int Sum)[] zones)
    {
        var restaurant = await Seed.RestaurantAsync(context, r =>
        {
            r.Title = title + _tag;
            configure?.Invoke(r);
            r.RestaurantSchedules.Add(new RestaurantSchedule
            {
                Days = [0, 1, 2, 3, 4, 5, 6], TimeFrom = new TimeOnly(10, 0), TimeTo = new TimeOnly(12, 30)
            });
            foreach (var zone in zones)
            {
                // Days is empty and TimeFrom equals TimeTo at Now, yet the delivery listing still
                // uses these zones.
                r.Zones.Add(new Zone
                {
                    Coordinates = Square(37.6 + shift, 55.75, 0.05), DeliveryTime = zone.Time, MinOrderSum = zone.Sum,
                    Days = [], TimeFrom = Now, TimeTo = Now
                });
            }
        });
        return (restaurant, (await Seed.MenuAsync(context, restaurant.Id, ("1", 100))).Category.Id);
    }

    /// <summary>
    /// A closed ring of five corners, the last repeating the first as LinearRing requires, in SRID
    /// 4326 (WGS 84 longitude/latitude).
    /// </summary>
    private static Polygon Square(double lng, double lat, double d) => new(new LinearRing(
    [
        new(lng - d, lat - d), new(lng + d, lat - d), new(lng + d, lat + d), new(lng - d, lat + d), new(lng - d, lat - d)
    ])) { SRID = 4326 };
}
