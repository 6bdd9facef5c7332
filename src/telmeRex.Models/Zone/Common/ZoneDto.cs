/*
 * Delivery zone as returned: a list of points and an optional Center, delivery time, minimum order
 * sum, price, a DateTime time window and day numbers.
 */
using telmeRex.Models.Common;

namespace telmeRex.Models.Zone.Common;

public class ZoneDto
{
    public Guid Id { get; set; }
    public Guid RestaurantId { get; set; }
    public IEnumerable<ZonePoint> Coordinates { get; set; }
    public int DeliveryTime { get; set; }
    public int MinOrderSum { get; set; }
    public int Price { get; set; }
    public Center? Center { get; set; }
    public DateTime TimeFrom { get; set; }
    public DateTime TimeTo { get; set; }
    public int[] Days { get; set; }
}
