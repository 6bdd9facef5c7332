/*
 * Runs the restaurant repository against the shared test database. It covers listing with image
 * URLs and their defaults, manager access, the create, settings and delete lifecycle,
 * per-organization allowed lists, and schedule overlap and containment checks. Every repository
 * comes from Repo with the fixture's image settings, which the expected URLs depend on.
 * Restaurants come from Seed with unique titles, and lookups go by those titles or ids.
 */
using Microsoft.EntityFrameworkCore;
using telmeRex.Models.AllowedRestaurant.Admin;
using telmeRex.Models.Restaurant.Admin;
using telmeRex.Models.Restaurant.Common;
using telmeRex.Models.Schedule.Admin;
using telmeRex.PostgreSQL.Restaurant.Context;
using telmeRex.PostgreSQL.Restaurant.Repositories;

namespace telmeRex.PostgreSQL.Restaurant.Tests;

[Collection(DbCollection.Name)]
public class RestaurantAdminTests(DbFixture fixture)
{
    /// <summary>
    /// Whole-hour time of day, used for schedule bounds.
    /// </summary>
    private static TimeOnly T(int hour) => new(hour, 0);

    private static RestaurantRepository Repo(TelmeRexContext db) => new(db, DbFixture.Images);

    [Fact]
    public async Task RestaurantsAreListedWithImagesAndAvailableToManagers()
    {
        await using var db = fixture.CreateContext();
        var a = await Seed.RestaurantAsync(db, r => r.Logo = "a.png");
        // b is given a's brand, so a listing by a's brand id returns both restaurants.
        var b = await Seed.RestaurantAsync(db, r => r.Brand = a.Brand);
        var repo = Repo(db);

        // Ordering by Id != a.Id puts a first. a was seeded with a logo but no background, so it
        // gets its own logo and the default background. b has neither and gets the default logo.
        var list = (await repo.GetRestaurantsAsync(1, 10, a.BrandId, null)).Items.OrderBy(x => x.Id != a.Id).ToList();
        Assert.Equal([a.Id, b.Id], list.Select(x => x.Id));
        Assert.Equal(("https://img/a.png", "https://img/restaurant_background_default.png"), (list[0].Logo, list[0].Background));
        Assert.Equal("https://img/restaurant_logo_default.png", list[1].Logo);
        // The title is upper-cased here, yet b is still found, so the title search ignores case.
        Assert.Equal(b.Id, Assert.Single((await repo.GetRestaurantsAsync(1, 10, a.BrandId, b.Title.ToUpper())).Items).Id);

        await repo.UpdateLogoAsync(b, "l.png");
        await repo.UpdateBackgroundAsync(b, "bg.png");
        var dto = Assert.Single((await repo.GetRestaurantsAsync(1, 10, null, b.Title)).Items);
        Assert.Equal(("https://img/l.png", "https://img/bg.png"), (dto.Logo, dto.Background));

        var user = Guid.NewGuid();
        // The manager is linked only to a, so the available list and the manager check include a
        // and exclude b.
        db.Add(new Models.Manager { UserId = user, RestaurantManagers = { new() { RestaurantId = a.Id } } });
        await db.SaveChangesAsync();
        Assert.Equal(a.Id, Assert.Single((await repo.GetAvailableRestaurantsAsync(1, 10, null, user))!.Items).Id);
        Assert.True(await repo.IsRestaurantManagerAsync(a.Id, user));
        Assert.False(await repo.IsRestaurantManagerAsync(b.Id, user));
    }

    [Fact]
    public async Task RestaurantIsCreatedFoundChangedAndDeleted()
    {
        await using var db = fixture.CreateContext();
        var o = await Seed.RestaurantAsync(db);
        var repo = Repo(db);

        var c = await repo.CreateRestaurantAsync(new AdminRestaurantCreateModel { BrandId = o.BrandId, Address = "St", IsActive = true });
        Assert.Equal(o.BrandId, (await repo.GetRestaurantAsync(c.Id))!.Brand.Id);
        Assert.Equal("St", (await repo.FindRestaurantDtoAsync(c.Id))!.Address);
        // True here because both ids exist. Once c is deleted the same call returns false, so it
        // needs every id to exist.
        Assert.True(await repo.IsRestaurantsExistAsync([c.Id, o.Id]));
        await repo.CreateRestaurantImageAsync(c.Id, "i.png");

        // The single-restaurant change sets HasGift on o. The batch change then sets the phone and
        // the kitchens on both restaurants.
        await repo.ChangeSettingsRestaurantAsync(await repo.GetRestaurantAsync(o.Id, true), new AdminRestaurantSettingsModel { HasGift = true });
        await repo.ChangeSettingsRestaurantsAsync(await repo.GetRestaurantsAsync([c.Id, o.Id], true),
            new AdminRestaurantsSettingsModel { Settings = new CommonRestaurantSettings { Phone = "+1" }, Kitchens = [2] });

        // A fresh context reads the saved rows from the database rather than the entities already
        // tracked by db.
        await using var fresh = fixture.CreateContext();
        var rows = await fresh.Restaurant.Where(x => x.Id == c.Id || x.Id == o.Id).OrderBy(x => x.Id != o.Id).ToListAsync();
        // o keeps HasDelivery from the seed alongside the new HasGift, and its kitchens become
        // just 2 in place of the seeded 1. c keeps IsActive from its creation.
        Assert.Equal((true, true, "+1", 2), (rows[0].HasGift, rows[0].HasDelivery, rows[0].Settings.Phone, rows[0].Kitchens.Single()));
        Assert.Equal((true, "+1"), (rows[1].IsActive, rows[1].Settings.Phone));

        // After deletion the single lookups return null and the existence checks fail, while the
        // multi-id lookup returns only o.
        Assert.True(await repo.DeleteRestaurantAsync(await repo.GetRestaurantAsync(c.Id, true)));
        Assert.Null(await repo.GetRestaurantAsync(c.Id));
        Assert.Null(await repo.FindRestaurantDtoAsync(c.Id));
        Assert.False(await repo.IsRestaurantExistAsync(c.Id));
        Assert.False(await repo.IsRestaurantsExistAsync([c.Id, o.Id]));
        Assert.Equal(o.Id, Assert.Single(await repo.GetRestaurantsAsync([c.Id, o.Id])).Id);
    }

    [Fact]
    public async Task AllowedListLimitsAnOrganisationOnlyWhileItHasOne()
    {
        await using var db = fixture.CreateContext();
        var (a, b) = (await Seed.RestaurantAsync(db), await Seed.RestaurantAsync(db));
        var repo = Repo(db);
        var model = new AdminAllowedRestaurantCreateModel { RestaurantsIds = [a.Id], OrganizationIds = [Guid.NewGuid(), Guid.NewGuid()] };
        var org = model.OrganizationIds[0];

        // With no allowed rows yet, the organization may use any restaurant.
        Assert.True(await repo.IsRestaurantAllowedAsync(org, b.Id));
        await repo.CreateAllowedRestaurantsAsync(model);
        // After the repeated create there is still one row per organization for a, two in total,
        // so existing pairs are not added again.
        await repo.CreateAllowedRestaurantsAsync(model);
        Assert.Equal(2, await db.AllowedRestaurant.CountAsync(x => x.RestaurantId == a.Id));
        Assert.True(await repo.IsRestaurantAllowedAsync(org, a.Id));
        // Once the organization has a list, restaurants outside it are refused. Deleting the list
        // lifts the limit again.
        Assert.False(await repo.IsRestaurantAllowedAsync(org, b.Id));

        Assert.True(await repo.DeleteAllowedRestaurantsAsync(model));
        Assert.True(await repo.IsRestaurantAllowedAsync(org, b.Id));
    }

    [Fact]
    public async Task SchedulesAreCreatedCheckedAndDeleted()
    {
        await using var db = fixture.CreateContext();
        var r = await Seed.RestaurantAsync(db);
        var repo = Repo(db);
        // mon is a Monday at noon UTC.
        var mon = new DateTime(2026, 3, 2, 12, 0, 0, DateTimeKind.Utc);

        // The open schedule has no date range and covers days 1 and 2 from 10 to 18. The second
        // schedule covers day 3 only, from a week before mon to the day after it.
        var open = await repo.CreateRestaurantScheduleAsync(r.Id, new AdminRestaurantScheduleModel
            { Days = [1, 2], TimeFrom = T(10), TimeTo = T(18) });
        await repo.CreateRestaurantScheduleAsync(r.Id, new AdminRestaurantScheduleModel
            { Days = [3], TimeFrom = T(10), TimeTo = T(18), DateFrom = mon.AddDays(-7), DateTo = mon.AddDays(1) });

        Assert.Equal(new[] { 1, 2 }, (await repo.GetRestaurantScheduleAsync(open.Id))!.Days);
        Assert.True(await repo.IsScheduleIntersectionAsync(r.Id, null, null, T(17), T(20), [2, 5]));
        Assert.False(await repo.IsScheduleIntersectionAsync(r.Id, null, null, T(17), T(20), [4]));
        // The range starts exactly where the schedule ends, at 18, and this touching bound does
        // not count as an overlap.
        Assert.False(await repo.IsScheduleIntersectionAsync(r.Id, null, null, T(18), T(20), [1]));
        // A range open at one end overlaps the dated schedule when its given bound falls inside
        // that schedule. Starting two days after mon is past the schedule's end, so day 3 no
        // longer matches.
        Assert.True(await repo.IsScheduleIntersectionAsync(r.Id, mon, null, T(12), T(14), [3]));
        Assert.True(await repo.IsScheduleIntersectionAsync(r.Id, null, mon, T(12), T(14), [3]));
        Assert.False(await repo.IsScheduleIntersectionAsync(r.Id, mon.AddDays(2), null, T(12), T(14), [3]));
        // The open schedule has no dates, so any range meets it on day 1.
        Assert.True(await repo.IsScheduleIntersectionAsync(r.Id, null, mon, T(12), T(14), [1]));

        // Noon on mon is inside the open schedule, and seven hours later is past its end. Five
        // days before mon is a Wednesday inside the dated schedule, while two days after mon is a
        // Wednesday past its end.
        Assert.True(await repo.IsInsideScheduleAsync(r.Id, mon));
        Assert.False(await repo.IsInsideScheduleAsync(r.Id, mon.AddHours(7)));
        Assert.True(await repo.IsInsideScheduleAsync(r.Id, mon.AddDays(-5)));
        Assert.False(await repo.IsInsideScheduleAsync(r.Id, mon.AddDays(2)));

        // After the open schedule is deleted, noon on mon falls outside every remaining schedule.
        Assert.True(await repo.DeleteRestaurantScheduleAsync((await repo.GetRestaurantScheduleAsync(open.Id, true))!));
        Assert.Null(await repo.GetRestaurantScheduleAsync(open.Id));
        Assert.False(await repo.IsInsideScheduleAsync(r.Id, mon));
    }
}
