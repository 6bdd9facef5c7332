/*
 * Delivery address with a ZonePoint for position, free-text parts from city down to door phone,
 * full and short forms, and a region ISO code.
 */
using telmeRex.Models.Common;

namespace telmeRex.Models.Address.Customer;

public class DeliveryAddress
{
    public ZonePoint Coordinates { get; set; }
    public string City { get; set; }
    public string Street { get; set; }
    public string Entrance { get; set; }
    public string Flat { get; set; }
    public string Floor { get; set; }
    public string DoorPhone { get; set; }
    public string Comment { get; set; }
    public string FullAddress { get; set; }
    public string ShortAddress { get; set; }
    public string RegionIsoCode { get; set; }
}
