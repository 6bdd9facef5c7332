/*
 * Customer order input. Coordinates takes longitude first, DeliveryType defaults to Delivery,
 * AddressDetails may be null, and Program passes the positions as a separate argument.
 */
using telmeRex.Models.Common;
using telmeRex.Models.Restaurant.Common;

namespace telmeRex.Models.Order.Customer;

public class CustomerOrderCreateModel
{
    public Guid RestaurantId { get; set; }
    public DeliveryType DeliveryType { get; set; }
    public string Address { get; set; }
    public AddressDetails? AddressDetails { get; set; }
    public ZonePoint Coordinates { get; set; }
    public DateTime Date { get; set; }
    public string Phone { get; set; }
    public int Persons { get; set; }
    public string Comment { get; set; }
}
