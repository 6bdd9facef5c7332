/*
 * Input for a new delivery zone: the polygon as points (empty by default), an optional center,
 * delivery time, minimum order sum, price, time window and weekdays.
 */
using telmeRex.Models.Common;

namespace telmeRex.Models.Zone.Common;

public class ZoneCreateModel
{
    public Guid RestaurantId { get; set; }
    public ZonePoint[] Coordinates { get; set; } = [];
    public Center? Center { get; set; }
    public int DeliveryTime { get; set; }
    public int MinOrderSum { get; set; }
    public int Price { get; set; }
    public DateTime TimeFrom { get; set; }
    public DateTime TimeTo { get; set; }
    public int[] Days { get; set; }
}
