/*
 * Take-away preparation time and minimum order sum for a restaurant.
 */
namespace telmeRex.Models.Restaurant.Common;

public class CommonRestaurantTakeAwaySettings
{
    public int TakeAwayPreparationTime { get; set; }
    public int TakeAwayMinOrderSum { get; set; }
}
