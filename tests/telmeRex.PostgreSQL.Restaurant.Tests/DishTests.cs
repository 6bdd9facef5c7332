/*
 * Integration tests for dishes. The admin test creates a dish in two categories with two additions
 * and a param, lists it, updates it through a second context, sets and removes its image, and
 * deletes it. The customer test covers which dishes a customer sees, order-item lookup with the
 * category schedule, schedule validation at chosen times, hiding dishes by code, and price
 * listing.
 */
using Microsoft.EntityFrameworkCore;
using telmeRex.Models.Category.Common;
using telmeRex.Models.Dish.Customer;
using telmeRex.Models.Dish.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.PostgreSQL.Restaurant.Repositories;

namespace telmeRex.PostgreSQL.Restaurant.Tests;

[Collection(DbCollection.Name)]
public class DishTests(DbFixture fixture)
{
    [Fact]
    public async Task AdminCreateListUpdateImagesAndDelete()
    {
        await using var context = fixture.CreateContext();
        // Seeding yields the menu, its one category, and dishes A1 at 50 and A2 at 60.
        var (menu, first, dishes) = await Seed.MenuAsync(context, (await Seed.RestaurantAsync(context)).Id, ("A1", 50), ("A2", 60));
        var second = new Category { MenuId = menu.Id, Title = "Second" };
        var third = new Category { MenuId = menu.Id, Title = "Third" };
        context.AddRange(second, third);
        await context.SaveChangesAsync();
        var repository = new DishRepository(context, DbFixture.Images);
        var dish = await repository.CreateDishAsync(new RestaurantDishCreateModel
        {
            Title = "Pelmeni", Price = 500, Categories = [first.Id, second.Id], Additions = [dishes[0].Id, dishes[1].Id],
            Params = [new() { Param = "Вес", Value = "300" }]
        });

        // Filtering by second and searching PELM in capitals finds the dish. With no image set,
        // the image is the configured path plus the default file name.
        var dto = Assert.Single((await repository.GetDishesAsync(1, 10, menu.Id, second.Id, "PELM")).Items);
        Assert.Equal((dish.Id, "https://img/dish_logo_default.png"), (dto.Id, dto.Image));
        Assert.Equal(new[] { first.Id, second.Id }.Order(), dto.Categories.Order());
        Assert.Equal(dishes.Select(x => x.Id).Order(), dto.Additions.Order());
        // third holds no dishes yet, so its list is empty.
        Assert.Empty((await repository.GetDishesAsync(1, 10, menu.Id, third.Id, null)).Items);

        await using var host = fixture.CreateContext();
        repository = new DishRepository(host, DbFixture.Images);
        var tracked = (await repository.GetDishAsync(dish.Id, tracking: true))!;
        // Keeps the id of the join row to second, which stays through the update, to check that
        // the row is reused rather than recreated.
        var kept = tracked.DishCategories.Single(x => x.CategoryId == second.Id).Id;
        Assert.Equal((2, "300"), (tracked.Additions.Count, tracked.DishParams.Single().Value));
        // The update lists second and third and sets no Additions. The reload shows both additions
        // removed and the param set replaced.
        await repository.UpdateDishAsync(tracked, new RestaurantDishUpdateModel
            { Title = "Pelmeni 2", Price = 600, Categories = [second.Id, third.Id], Params = [new() { Param = "Ккал", Value = "900" }] });
        // The entity stores the bare file name; only listings prefix the URL path.
        await repository.SaveDishImageAsync(tracked, "p.png");

        var saved = (await new DishRepository(fixture.CreateContext(), DbFixture.Images).GetDishAsync(dish.Id))!;
        Assert.Equal(("Pelmeni 2", 600, "p.png"), (saved.Title, saved.Price, saved.Image));
        Assert.Equal(new[] { second.Id, third.Id }.Order(), saved.DishCategories.Select(x => x.CategoryId).Order());
        Assert.Contains(saved.DishCategories, x => x.Id == kept);
        Assert.Empty(saved.Additions);
        Assert.Equal("Ккал", saved.DishParams.Single().Param);
        // Removing the image puts the listing back on the default file.
        Assert.True(await repository.DeleteDishImageAsync(tracked));
        Assert.EndsWith("default.png", (await repository.GetDishesAsync(1, 10, menu.Id, null, null)).Items.Single(x => x.Id == dish.Id).Image);
        Assert.True(await repository.IsDishExistAsync(dish.Id));
        Assert.True(await repository.DeleteDishAsync(tracked));
        Assert.False(await repository.IsDishExistAsync(dish.Id));
    }

    [Fact]
    public async Task CustomerListOrderItemsScheduleStopListAndPrices()
    {
        await using var context = fixture.CreateContext();
        // Five dishes in one category: V plain, H hidden, D deleted, X an addition, W plain.
        var (menu, category, d) = await Seed.MenuAsync(context, (await Seed.RestaurantAsync(context)).Id,
            ("V", 100), ("H", 200), ("D", 300), ("X", 400), ("W", 500));
        // A second menu of the same restaurant with its own V, used to check that hiding by code
        // stays within one menu.
        var other = await Seed.MenuAsync(context, menu.RestaurantId, ("V", 100));
        (d[1].IsHidden, d[2].IsDeleted, d[3].IsAddition) = (true, true, true);
        // Makes X an addition of V, so V's listing carries X's id.
        context.Add(new DishAddition { DishId = d[3].Id, ParentDishId = d[0].Id });
        // The category is open only on day 1 (Monday), from 10:00 to 12:00.
        category.Schedule = [new CategorySchedule { Days = [1], TimeFrom = new(10, 0), TimeTo = new(12, 0) }];
        context.Update(category);
        await context.SaveChangesAsync();
        var repository = new DishRepository(fixture.CreateContext(), DbFixture.Images);

        var items = (await repository.GetDishesAsync(new CustomerDishPageFilter { Page = 1, Count = 10 }, menu.Id)).Items;
        // Only V and W are listed; the hidden, deleted and addition dishes drop out.
        Assert.Equal(["Dish V", "Dish W"], items.Select(x => x.Title).Order());
        Assert.Equal([d[3].Id], items.Single(x => x.Title == "Dish V").Additions);

        // Order lookup keeps Count 2, gives the unit price 100, and carries the category's delete
        // flag and schedule.
        var item = Assert.Single(await repository.GetDishCategoryItemAsync([new OrderPosition { DishId = d[0].Id, Count = 2 }], menu.Id));
        Assert.Equal((d[0].Id, 2, 100, false), (item.DishId, item.Count, item.Price, item.CategoryIsDeleted));
        Assert.Equal(new TimeOnly(12, 0), item.CategorySchedule.Single().TimeTo);
        // This moment is a Monday at 11:00 UTC, inside the period; two hours later it is outside.
        var monday = new DateTime(2024, 5, 13, 11, 0, 0, DateTimeKind.Utc);
        Assert.True(await repository.IsValidCategoriesDishesScheduleAsync([d[0].Id, other.Dishes[0].Id], monday));
        Assert.False(await repository.IsValidCategoriesDishesScheduleAsync([d[0].Id], monday.AddHours(2)));

        // Hides by dish code within this menu. V and H match but deleted D does not, so 2 rows
        // change and the other menu's V stays visible.
        Assert.Equal(2, await repository.SetHideAsync(menu.Id, ["V", "H", "D"], true, default));
        var hidden = await fixture.CreateContext().Dish.Where(x => x.IsHidden).Select(x => x.Id).ToListAsync();
        Assert.Equal([true, true, false], new[] { d[0].Id, d[1].Id, other.Dishes[0].Id }.Select(hidden.Contains));
        // Active prices include hidden dishes and the addition X but not deleted D; Order sorts
        // the pairs by title first.
        Assert.Equal([("Dish H", 200), ("Dish V", 100), ("Dish W", 500), ("Dish X", 400)],
            (await repository.SelectActiveDishPricesAsync(menu.Id)).Order());
    }
}
