/*
 * Settings model with exactly the fields of AdminRestaurantSettingsModel.
 */
namespace telmeRex.Models.Restaurant.Admin;

public class AdminRestaurantsSettingsModel : AdminRestaurantSettingsModel
{
}
