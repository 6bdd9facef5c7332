/*
 * Restaurant as shown to admins: brand id and title, logo and background strings, address, and
 * delivery, take-away, discount and gift flags. It also has kitchen codes as ints, legal and
 * contact settings, and timestamps.
 */
using telmeRex.Models.Restaurant.Common;

namespace telmeRex.Models.Restaurant.Admin;

public class AdminRestaurantDto
{
    public Guid Id { get; set; }
    public CommonRestaurantBrandDto Brand { get; set; }
    public string Title { get; set; }
    public string Logo { get; set; }
    public string Background { get; set; }
    public string Address { get; set; }
    public bool HasDelivery { get; set; }
    public bool HasTakeAway { get; set; }
    public bool HasDiscount { get; set; }
    public bool HasGift { get; set; }
    public int[] Kitchens { get; set; }
    public bool IsActive { get; set; }
    public CommonRestaurantSettings Settings { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
