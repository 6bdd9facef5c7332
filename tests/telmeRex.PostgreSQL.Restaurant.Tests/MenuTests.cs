/*
 * Covers MenuRepository: CRUD with a date-window listing, bulk import that builds a menu graph
 * from flat rows, choosing the active menu, staging changes for a unit-of-work commit, and listing
 * menu ids updated since a given time, grouped by restaurant. Each test seeds its own restaurant,
 * so the shared database can hold data from other tests.
 */
using Microsoft.EntityFrameworkCore;
using telmeRex.Models.Menu.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.PostgreSQL.Restaurant.Repositories;

namespace telmeRex.PostgreSQL.Restaurant.Tests;

[Collection(DbCollection.Name)]
public class MenuTests(DbFixture fixture)
{
    /// <summary>
    /// A fixed UTC midnight, used as the base date so that windows and the imported menu title are
    /// predictable.
    /// </summary>
    private static readonly DateTime Day = new(2024, 5, 10, 0, 0, 0, DateTimeKind.Utc);

    [Fact]
    public async Task CrudAndListByDates()
    {
        await using var context = fixture.CreateContext();
        var restaurant = await Seed.RestaurantAsync(context);
        var repository = new MenuRepository(context);
        var menu = await repository.CreateMenuAsync(new RestaurantMenuCreateModel
            { RestaurantId = restaurant.Id, Title = "May", IsActive = true, DateFrom = Day, DateTo = Day.AddDays(7) });
        // Starts 30 days after May and has no DateTo, so it lies outside the window queried next.
        await repository.CreateMenuAsync(new() { RestaurantId = restaurant.Id, Title = "June", DateFrom = Day.AddDays(30) });

        // The seven-day window matches only the May menu. The result also carries the restaurant's
        // title and seeded address.
        var list = await repository.GetMenusAsync(new RestaurantMenuPageFilter
            { RestaurantId = restaurant.Id, DateFrom = Day, DateTo = Day.AddDays(7), Page = 1, Count = 10 });
        var dto = Assert.Single(list.Items);
        Assert.Equal((menu.Id, restaurant.Title, "Tverskaya 1"), (dto.Id, dto.Restaurant.Title, dto.Restaurant.Address));

        // A second context holds the tracked entity, so update and delete act on an instance
        // attached to the context that saves it. The title check reads through yet another new
        // context to see what was committed.
        await using var host = fixture.CreateContext();
        repository = new MenuRepository(host);
        var tracked = (await repository.GetMenuAsync(menu.Id, tracking: true))!;
        await repository.UpdateMenuAsync(tracked, new() { Title = "May 2", DateFrom = Day, DateTo = Day.AddDays(3) });
        Assert.Equal("May 2", (await new MenuRepository(fixture.CreateContext()).GetMenuAsync(menu.Id))!.Title);
        Assert.True(await repository.IsMenuExistAsync(menu.Id));
        // After deletion, both the existence check and the plain lookup skip the menu.
        Assert.True(await repository.DeleteMenuAsync(tracked));
        Assert.False(await repository.IsMenuExistAsync(menu.Id));
        Assert.Null(await repository.GetMenuAsync(menu.Id));
    }

    [Fact]
    public async Task ImportBuildsOneMenuWithCategoriesDishesAndParams()
    {
        await using var context = fixture.CreateContext();
        var restaurant = await Seed.RestaurantAsync(context);
        (string Category, string Title, string Code, int Price)[] rows = [("Soups", "Borsch", "B1", 300), ("Salads", "Olivier", "O1", 250), ("Soups", "Shchi", "S1", 280)];

        var imported = await new MenuRepository(context).ImportMenuAsync(rows.Select(x => new RestaurantMenuImportItem
        {
            DateFrom = Day, Category = x.Category, DishTitle = x.Title, DishStructure = x.Title + " beet", DishCode = x.Code,
            DishPrice = x.Price, DishParams = [("Ккал", "120")]
        }).ToArray(), restaurant.Id);

        var menu = await fixture.CreateContext().Menu.Where(x => x.Id == imported.Id)
            .Include(x => x.Categories).ThenInclude(x => x.DishCategories).ThenInclude(x => x.Dish).ThenInclude(x => x.DishParams)
            .SingleAsync();
        // The menu title is built from the rows' DateFrom using the current culture's short date
        // format, so the expected value is formatted the same way here.
        Assert.Equal($"Меню на {Day.Date.ToShortDateString()}", menu.Title);
        Assert.Equal(["Salads", "Soups"], menu.Categories.Select(x => x.Title).Order());
        var dish = menu.Categories.Single(x => x.Title == "Soups").DishCategories.Select(x => x.Dish).Single(x => x.Code == "S1");
        // DishStructure becomes the dish Description, and the integer price is kept.
        Assert.Equal(("Shchi", "Shchi beet", 280), (dish.Title, dish.Description, dish.Price));
        Assert.Equal(("Ккал", "120"), (dish.DishParams.Single().Param, dish.DishParams.Single().Value));
    }

    [Fact]
    public async Task ActiveMenusDateToAddAndUpdatedAfter()
    {
        await using var context = fixture.CreateContext();
        var restaurant = await Seed.RestaurantAsync(context);
        var now = DateTime.UtcNow;
        // Builds a menu whose DateFrom is offset from now by the given hours; the flags make
        // inactive or deleted variants.
        Menu New(int hours, bool active = true, bool deleted = false) => new()
            { RestaurantId = restaurant.Id, Title = "M", IsActive = active, IsDeleted = deleted, DateFrom = now.AddHours(hours) };
        // Menus by index: 0 started 48h ago, 1 started 24h ago, 2 starts in 24h, 3 is inactive, 4
        // is deleted, and 5 started 72h ago with UpdatedAt pinned to the fixed past day.
        Menu[] menus = [New(-48), New(-24), New(24), New(-1, active: false), New(-1, deleted: true), New(-72)];
        menus[5].UpdatedAt = Day;
        context.AddRange(menus);
        await context.SaveChangesAsync();

        var (factory, unitOfWork) = fixture.CreateUnitOfWork();
        var repository = new MenuRepository(factory.DbContext);
        // The active menu is the latest one that has already started and is active and not
        // deleted: menu 1 beats 0 and 5, and 2 has not started yet.
        Assert.Equal(menus[1].Id, await repository.GetActiveMenuIdAsync(restaurant.Id));
        var active = (await repository.GetActiveMenuAsync(restaurant.Id))!;
        Assert.Equal(menus[1].Id, active.Id);
        // The listing holds every qualifying menu, newest start first: 24h, 48h, then 72h ago.
        Assert.Equal([menus[1].Id, menus[0].Id, menus[5].Id],
            (await repository.SelectActiveMenusAsync([restaurant.Id], default)).Select(x => x.Id));

        // Both this date change and AddMenu only stage changes on the unit of work's context;
        // nothing is written until CommitAsync.
        repository.ChangeMenuDateToAsync(active, now);
        var added = New(-2);
        repository.AddMenu(added);
        await unitOfWork.CommitAsync();
        await using var check = fixture.CreateContext();
        // Compared with a 1 ms tolerance because PostgreSQL timestamps keep microseconds while
        // DateTime keeps 100 ns ticks.
        Assert.Equal(now, (await check.Menu.SingleAsync(x => x.Id == active.Id)).DateTo!.Value, TimeSpan.FromMilliseconds(1));
        Assert.True(await check.Menu.AnyAsync(x => x.Id == added.Id));

        var updated = await repository.SelectMenuIdsUpdatedAfterAsync(now.AddMinutes(-1));
        // Results are keyed by restaurant id. They include the inactive and deleted menus, menu 1
        // (touched by the date change) and the added menu. They exclude menu 5, whose UpdatedAt is
        // in the past, and menu 2, which starts tomorrow.
        Assert.Equal(new[] { menus[0].Id, menus[1].Id, menus[3].Id, menus[4].Id, added.Id }.Order(), updated[restaurant.Id].Order());
    }
}
