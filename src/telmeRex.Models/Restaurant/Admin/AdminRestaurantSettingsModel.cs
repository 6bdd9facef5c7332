/*
 * Restaurant settings update in which every field is nullable, so a missing value can be told
 * apart from false or an empty array.
 */
using telmeRex.Models.Restaurant.Common;

namespace telmeRex.Models.Restaurant.Admin;

public class AdminRestaurantSettingsModel
{
    public CommonRestaurantSettings? Settings { get; set; }
    public bool? HasDelivery { get; set; }
    public bool? HasTakeAway { get; set; }
    public bool? HasDiscount { get; set; }
    public bool? HasGift { get; set; }
    public int[]? Kitchens { get; set; }
    public bool? IsActive { get; set; }
}
