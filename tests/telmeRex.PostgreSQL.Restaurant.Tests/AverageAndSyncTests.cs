/*
 * Integration tests for the repository jobs that recompute stored averages and for the queries
 * that group delivery integration settings. The first test takes a cutoff before seeding, runs the
 * rating and price updates, and checks both how many rows each update touched and the resulting
 * averages. It then deletes a category and a menu, rerunning the price updates after each to see
 * the averages follow.
 */
using Microsoft.EntityFrameworkCore;
using telmeRex.Models.Restaurant.Common;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.PostgreSQL.Restaurant.Repositories;

namespace telmeRex.PostgreSQL.Restaurant.Tests;

[Collection(DbCollection.Name)]
public class AverageAndSyncTests(DbFixture fixture)
{
    /// <summary>
    /// Rating time well before every cutoff, so these ratings alone do not mark a restaurant as
    /// changed.
    /// </summary>
    private static readonly DateTime Old = new(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    [Fact]
    public async Task AveragesAreRecomputedWhereSomethingChanged()
    {
        await using var context = fixture.CreateContext();
        var lastUpdated = DateTime.UtcNow;
        // Each restaurant has one rating (2 and 4), both stamped with the old time.
        var changed = await Seed.RestaurantAsync(context, r => r.Ratings.Add(Rating(r, 2, Old)));
        var same = await Seed.RestaurantAsync(context, r => r.Ratings.Add(Rating(r, 4, Old)));
        // Only changed gains a rating after the cutoff, which is why a single restaurant is
        // recomputed, to (2 + 5) / 2 = 3.5.
        changed.Ratings.Add(Rating(changed, 5, null));
        var older = await Seed.MenuAsync(context, changed.Id, ("f", 700));
        // Moving this menu's start two days back makes the menu seeded next the restaurant's
        // current one, whose average is what the restaurant gets.
        older.Menu.DateFrom = DateTime.UtcNow.AddDays(-2);
        // Hidden c and addition d stay out of the average. Together with e from the extra
        // category, the menu mean is (100 + 202 + 499) / 3 = 267.
        var menu = await Seed.MenuAsync(context, changed.Id, ("a", 100), ("b", 202), ("c", 1000), ("d", 1000));
        (menu.Dishes[2].IsHidden, menu.Dishes[3].IsAddition) = (true, true);
        // A second category of the same menu; its dish e at 499 counts toward the menu average
        // until the category is deleted.
        var extra = new Category { Menu = menu.Menu, Title = "Extra" };
        extra.DishCategories.Add(new DishCategory { Category = extra, Dish = new Dish { Title = "e", Code = "e", Price = 499 } });
        context.Add(extra);
        await Seed.MenuAsync(context, same.Id, ("a", 100));
        await context.SaveChangesAsync();
        var restaurants = new RestaurantRepository(context, DbFixture.Images);
        var menus = new MenuRepository(context);

        // Only changed has a rating newer than the cutoff, so the count is 1.
        Assert.Equal(1, await restaurants.UpdateAverageRatingAsync(lastUpdated));
        // All three seeded menus are newer than the cutoff, so each is recomputed, and the
        // restaurant pass then touches both restaurants.
        Assert.Equal(3, await menus.UpdateAveragePriceAsync(lastUpdated, DateTime.UtcNow));
        Assert.Equal(2, await restaurants.UpdateAveragePriceAsync(lastUpdated, DateTime.UtcNow));
        // Ordering by Id == same.Id puts changed first, since false sorts before true. same keeps
        // its stored rating of 0 despite its rating of 4, and takes 100 from its one-dish menu.
        Assert.Equal([(3.5f, 267), (0f, 100)], (await restaurants.GetRestaurantsAsync([changed.Id, same.Id]))
            .OrderBy(x => x.Id == same.Id).Select(x => (x.AvgRating, x.AvgPrice)));

        // A fresh cutoff, so only what the following deletion changes is recomputed.
        lastUpdated = DateTime.UtcNow;
        await new CategoryRepository(context).DeleteCategoryAsync((await new CategoryRepository(context).GetCategoryAsync(extra.Id, true))!);
        // Deleting the extra category counts as one changed menu and one changed restaurant, both
        // becoming (100 + 202) / 2 = 151.
        Assert.Equal((1, 1), (await menus.UpdateAveragePriceAsync(lastUpdated, DateTime.UtcNow), await restaurants.UpdateAveragePriceAsync(lastUpdated, DateTime.UtcNow)));
        Assert.Equal((151, 151), ((await context.Menu.SingleAsync(x => x.Id == menu.Menu.Id)).AvgPrice, (await context.Restaurant.SingleAsync(x => x.Id == changed.Id)).AvgPrice));

        lastUpdated = DateTime.UtcNow;
        // Once the current menu is deleted, the restaurant average falls back to the older menu's
        // single 700 dish.
        await menus.DeleteMenuAsync(await menus.GetMenuAsync(menu.Menu.Id, true));
        Assert.Equal(1, await restaurants.UpdateAveragePriceAsync(lastUpdated, DateTime.UtcNow));
        Assert.Equal(700, (await context.Restaurant.SingleAsync(x => x.Id == changed.Id)).AvgPrice);
    }

    [Fact]
    public async Task SyncSettingsGroupLiveActiveRestaurantsByIntegrationType()
    {
        await using var context = fixture.CreateContext();
        // A random integration type keeps this test's group apart from rows that other tests leave
        // in the shared database.
        var type = Guid.NewGuid().ToString();
        var a = await Seed.RestaurantAsync(context, r => r.DeliverySettings = Settings(type, true, false));
        var b = await Seed.RestaurantAsync(context, r => r.DeliverySettings = Settings(type, false, true));
        var off = await Seed.RestaurantAsync(context, r => (r.IsActive, r.DeliverySettings) = (false, Settings(type, true, true)));
        var repository = new RestaurantRepository(context, DbFixture.Images);
        // Picks the one group for this type, checks that the group's settings carry the same type,
        // and returns its restaurant ids.
        async Task<List<Guid>> Ids(Task<IReadOnlyCollection<IntegrationRestaurantSettings>> settings) =>
            (await settings).Single(x => x.IntegrationType == type && x.Settings.IntegrationType == type).RestaurantIds;

        // Stop-list sync lists only a and zone sync only b, following their flags. Menu sync lists
        // both, and the inactive off is in none of them.
        Assert.Equal([a.Id], await Ids(repository.SelectStopListSyncSettingsAsync()));
        Assert.Equal([b.Id], await Ids(repository.SelectZoneSyncSettingsAsync()));
        Assert.Equal(new[] { a.Id, b.Id }.Order(), (await Ids(repository.SelectMenuSyncSettingsAsync())).Order());
        var active = (await repository.GetActiveRestaurantsAsync()).Select(x => x.Id).ToList();
        Assert.Contains(a.Id, active);
        Assert.DoesNotContain(off.Id, active);
        // Loading by id still returns the inactive restaurant together with its delivery settings.
        Assert.Equal(type, (await repository.SelectRestaurantAsync([off.Id])).Single().DeliverySettings.ApiDeliverySettings.IntegrationType);
    }

    /// <summary>
    /// Builds delivery settings with the menu API always on and the stop-list and zone API flags
    /// set per restaurant.
    /// </summary>
    private static DeliverySettings Settings(string type, bool stopList, bool zones) => new()
    {
        ApiDeliverySettings = new ApiDeliverySettingsBase { IntegrationType = type },
        HasStopListApi = stopList, HasZonesApi = zones, HasMenuApi = true
    };

    /// <summary>
    /// Builds a rating tied to a new order of the restaurant; a null time leaves both timestamps at
    /// default(DateTime).
    /// </summary>
    private static Rating Rating(Models.Restaurant restaurant, int value, DateTime? at) => new()
    {
        Value = value, CreatedAt = at ?? default, UpdatedAt = at ?? default,
        Order = new Order { Restaurant = restaurant, Date = DateTime.UtcNow }
    };
}
