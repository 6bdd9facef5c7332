/*
 * Customer delivery address DTO that also carries its record id.
 */
namespace telmeRex.Models.Order.Customer.CustomerDeliveryAddress;

public class CustomerDeliveryAddressIdentifiedDto : CustomerDeliveryAddressDto
{
    public Guid Id { get; set; }
}
