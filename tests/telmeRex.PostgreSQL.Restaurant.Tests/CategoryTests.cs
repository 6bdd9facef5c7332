/*
 * Integration tests for categories. The admin test covers list order and search, an update through
 * a second tracked context, lookup by ids, and deletion. The customer test checks which scheduled
 * categories a menu shows at the current moment. Reloads use fresh contexts so assertions read
 * stored values rather than tracked objects.
 */
using Microsoft.EntityFrameworkCore;
using telmeRex.Models.Category.Common;
using telmeRex.Models.Category.Customer;
using telmeRex.Models.Category.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Repositories;

namespace telmeRex.PostgreSQL.Restaurant.Tests;

[Collection(DbCollection.Name)]
public class CategoryTests(DbFixture fixture)
{
    [Fact]
    public async Task AdminListCrudAndByIds()
    {
        await using var context = fixture.CreateContext();
        // Seeding the menu also creates a category titled Category, which lists after the two
        // created here.
        var (menu, seeded, _) = await Seed.MenuAsync(context, (await Seed.RestaurantAsync(context)).Id);
        var repository = new CategoryRepository(context);
        var zeta = await repository.CreateCategoryAsync(new RestaurantCategoryCreateModel { MenuId = menu.Id, Title = "Zeta", Sort = 1 });
        var alpha = await repository.CreateCategoryAsync(new() { MenuId = menu.Id, Title = "Alpha", Sort = 2 });

        // Lists follow Sort, Zeta 1 then Alpha 2, followed by the seeded Category; an empty search
        // filters nothing.
        Assert.Equal(["Zeta", "Alpha", "Category"], (await repository.GetCategoriesAsync(1, 10, menu.Id, "")).Items.Select(x => x.Title));
        // Search ignores case: ALP finds Alpha.
        Assert.Equal(alpha.Id, Assert.Single((await repository.GetCategoriesAsync(1, 10, menu.Id, "ALP")).Items).Id);

        await using var host = fixture.CreateContext();
        repository = new CategoryRepository(host);
        var tracked = (await repository.GetCategoryAsync(zeta.Id, tracking: true))!;
        // The update model sets no Sort, and the reload shows Sort as null: the update clears
        // Zeta's 1 instead of keeping it.
        await repository.UpdateCategoryAsync(tracked, new RestaurantCategoryUpdateModel
            { Title = "Zeta 2", Schedule = [new CategorySchedule { Days = [1, 2], TimeFrom = new(10, 0), TimeTo = new(12, 0) }] });
        var reloaded = (await new CategoryRepository(fixture.CreateContext()).GetCategoryAsync(zeta.Id))!;
        Assert.Equal(("Zeta 2", null, new TimeOnly(12, 0)), (reloaded.Title, reloaded.Sort, reloaded.Schedule.Single().TimeTo));
        // GetCategories yields a query, so it needs ToListAsync; ids are compared without relying
        // on order.
        Assert.Equal(new[] { alpha.Id, zeta.Id }.Order(), (await repository.GetCategories([zeta.Id, alpha.Id]).ToListAsync()).Select(x => x.Id).Order());
        Assert.True(await repository.IsCategoryExistAsync(zeta.Id));
        // After deletion Zeta neither exists nor loads, and a null search still lists the seeded
        // category last.
        Assert.True(await repository.DeleteCategoryAsync(tracked));
        Assert.False(await repository.IsCategoryExistAsync(zeta.Id));
        Assert.Null(await repository.GetCategoryAsync(zeta.Id));
        Assert.Equal(seeded.Id, (await repository.GetCategoriesAsync(1, 10, menu.Id, null!)).Items.Last().Id);
    }

    [Fact]
    public async Task CustomerListShowsOnlyCategoriesOpenNowWithTodaysPeriod()
    {
        await using var context = fixture.CreateContext();
        var (menu, _, _) = await Seed.MenuAsync(context, (await Seed.RestaurantAsync(context)).Id);
        // DayOfWeek numbers run from Sunday = 0, the same numbering the schedule Days use here.
        var today = DateTime.UtcNow.Date;
        var day = (int)today.DayOfWeek;
        void Add(string title, int weekDay, int fromHour, int fromMinute, int toHour, int toMinute) =>
            context.Add(new Models.Category { MenuId = menu.Id, Title = title, Schedule =
                [new() { Days = [weekDay], TimeFrom = new(fromHour, fromMinute), TimeTo = new(toHour, toMinute) }] });
        // Open covers all of today, and Closed sits two days ahead, so only Open matches today's
        // own date.
        Add("Open", day, 0, 0, 23, 59);
        // Overnight starts and ends at 23:59 yesterday; because its end is not after its start, it
        // runs on into today and is listed.
        Add("Overnight", (day + 6) % 7, 23, 59, 23, 59);
        Add("Closed", (day + 2) % 7, 0, 0, 23, 59);
        // Yesterday ends at 23:58 on its own day, so it is not listed today.
        Add("Yesterday", (day + 6) % 7, 0, 0, 23, 58);
        await context.SaveChangesAsync();

        // The last argument, 3, is an hour offset, which shows up as the returned period's +03:00
        // offset.
        var items = (await new CategoryRepository(fixture.CreateContext())
            .GetCategoriesAsync(new CustomerCategoryPageFilter { Page = 1, Count = 10 }, menu.Id, 3)).Items.ToList();

        // The seeded Category is listed too, with no active period.
        Assert.Equal(["Category", "Open", "Overnight"], items.Select(x => x.Title).Order());
        Assert.Null(items.Single(x => x.Title == "Category").ActivePeriodAtCurrentDay);
        var period = items.Single(x => x.Title == "Open").ActivePeriodAtCurrentDay!;
        // DateTimeOffset equality compares instants: From equals today 00:00 UTC and To equals
        // today plus 1439 minutes (23:59), while their Offset is +3 hours.
        Assert.Equal((new DateTimeOffset(today), new DateTimeOffset(today.AddMinutes(1439)), TimeSpan.FromHours(3)),
            (period.DateTimeFrom, period.DateTimeTo, period.DateTimeTo.Offset));
        // RestaurantDateTime is the current instant, within a minute.
        Assert.Equal(DateTimeOffset.UtcNow, period.RestaurantDateTime, TimeSpan.FromMinutes(1));
    }
}
