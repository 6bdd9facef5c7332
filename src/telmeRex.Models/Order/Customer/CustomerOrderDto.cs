/*
 * Order as shown to customers: a group id beside its own id, restaurant id and title, status code
 * with message, delivery time, priced positions, optional address details, timestamps and a
 * soft-delete flag.
 */
using telmeRex.Models.Common;

namespace telmeRex.Models.Order.Customer;

public class CustomerOrderDto
{
    public Guid Id { get; set; }
    public Guid GroupId { get; set; }
    public DateTime Date { get; set; }
    public string Address { get; set; }
    public CustomerRestaurantOrderDto Restaurant { get; set; }
    public CustomerOrderStatusOrderDto OrderStatus { get; set; }
    public int DeliveryTime { get; set; }
    public IEnumerable<CustomerOrderPositionItem> Positions { get; set; }
    public AddressDetails? AddressDetails { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
}
