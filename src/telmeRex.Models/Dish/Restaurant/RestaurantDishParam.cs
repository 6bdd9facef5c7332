/*
 * Dish parameter as a parameter name and its value, both strings.
 */
namespace telmeRex.Models.Dish.Restaurant;

public class RestaurantDishParam
{
    public string Param { get; set; }
    public string Value { get; set; }
}
