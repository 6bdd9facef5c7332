/*
 * Dish update input with exactly the fields and defaults of the create model.
 */
namespace telmeRex.Models.Dish.Restaurant;

public class RestaurantDishUpdateModel : RestaurantDishCreateModel
{
}
