/*
 * Checks that the legacy migration repository inserts rows on a first run and updates the same ids
 * on a second run. Menu, category, dish, dish-category link and dish parameters are mapped from
 * legacy entities and written through one unit of work per run. The final read checks the whole
 * graph and confirms that creation timestamps survive the update.
 */
using Microsoft.EntityFrameworkCore;
using telmeRex.Models.Legacy;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Repositories;

namespace telmeRex.PostgreSQL.Restaurant.Tests;

[Collection(DbCollection.Name)]
public class LegacyMigrationTests(DbFixture fixture)
{
    [Fact]
    public async Task MigrateInsertsThenUpdatesById()
    {
        await using var context = fixture.CreateContext();
        var restaurantId = (await Seed.RestaurantAsync(context)).Id;
        // One fixed UTC timestamp for every Created/Updated field, so the final assertion can
        // prove that the second run keeps the original CreatedAt.
        var at = new DateTime(2023, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        var menu = new MenuMigrateEntity { Id = Guid.NewGuid(), RestaurantId = restaurantId, Title = "Old", IsActive = true, DateFrom = at, CreatedAt = at, UpdatedAt = at };
        var category = new CategoryMigrateEntity { Id = Guid.NewGuid(), MenuId = menu.Id, Title = "Soups", Sort = 2, CreatedAt = at, UpdatedAt = at };
        var dish = new DishMigrateEntity { Id = Guid.NewGuid(), Title = "Borsch", Code = "B1", Price = 199.7m, CreatedAt = at, UpdatedAt = at };
        var link = new DishCategoryMigrateEntity { Id = Guid.NewGuid(), CategoryId = category.Id, DishId = dish.Id, CreatedAt = at, UpdatedAt = at };
        var dishParams = new DishParamsMigrateEntity { DishId = dish.Id, WeightVolume = "300 г", Proteins = "", Kcal = "120" };
        // Only non-empty legacy fields become parameters: the empty Proteins value is dropped, and
        // the weight and kcal pairs come out in that order.
        Assert.Equal([("Вес/Объем", "300 г"), ("Ккал", "120")], dishParams.MapToDishParams().Select(x => (x.Param, x.Value)));

        // Each run uses a fresh unit of work and commits once at the end. The calls go from
        // parents to children, so each row's menu, category or dish id was already staged before
        // the row that points to it.
        async Task MigrateAsync()
        {
            var (factory, unitOfWork) = fixture.CreateUnitOfWork();
            var repository = new LegacyMigrationRepository(factory.DbContext);
            await repository.MigrateMenusAsync([menu.MapToMenu()]);
            await repository.MigrateCategoriesAsync([category.MapToCategory()]);
            await repository.MigrateDishesAsync([dish.MapToDish()]);
            await repository.MigrateDishCategoriesAsync([link.MapToDishCategory()]);
            await repository.MigrateDishParamsAsync(dishParams.MapToDishParams());
            await unitOfWork.CommitAsync();
        }

        // The first run inserts. The edits below change one field at each level and fill in the
        // empty Fats value, so the second run must update existing rows and also add a new
        // parameter.
        await MigrateAsync();
        (menu.Title, category.Sort, dish.Price, link.IsDeleted) = ("New", 5, 250m, true);
        (dishParams.Kcal, dishParams.Fats) = ("130", "9");
        await MigrateAsync();

        await using var check = fixture.CreateContext();
        var saved = await check.DishCategory.Include(x => x.Category).ThenInclude(x => x.Menu)
            .Include(x => x.Dish).ThenInclude(x => x.DishParams).SingleAsync(x => x.Id == link.Id);
        // The tuple checks the updated title, sort, price and soft-delete flag, and that the dish
        // code, which was not edited, is kept.
        Assert.Equal(("New", 5, 250, true, "B1"), (saved.Category.Menu.Title, saved.Category.Sort, saved.Dish.Price, saved.IsDeleted, saved.Dish.Code));
        // Three parameters after the second run: the weight is unchanged, Fats is added because it
        // is no longer empty, and kcal is updated from 120 to 130. They are sorted because the
        // read gives no order.
        Assert.Equal([("Вес/Объем", "300 г"), ("Жиры", "9"), ("Ккал", "130")],
            saved.Dish.DishParams.Select(x => (x.Param, x.Value)).Order());
        Assert.Equal(at, saved.Dish.CreatedAt);
    }
}
