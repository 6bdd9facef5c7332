/*
 * Customer delivery address with coordinates split into Latitude and Longitude doubles, where
 * DeliveryAddress holds a ZonePoint; the other fields share DeliveryAddress's names.
 */
namespace telmeRex.Models.Order.Customer.CustomerDeliveryAddress;

public class CustomerDeliveryAddressDto
{
    public double Latitude { get; set; }
    public double Longitude { get; set; }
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
