/*
 * Declares asynchronous operations that each take a list of one restaurant model type, such as
 * menus or dishes, and return only a completion Task.
 */
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface ILegacyMigrationRepository
{
    Task MigrateMenusAsync(List<Menu> menus);
    Task MigrateCategoriesAsync(List<Category> categories);
    Task MigrateDishesAsync(List<Dish> dishes);
    Task MigrateDishCategoriesAsync(List<DishCategory> dishCategories);
    Task MigrateDishParamsAsync(List<DishParam> dishParams);
}
