/*
 * Restaurant reference inside a customer order: id and title.
 */
namespace telmeRex.Models.Order.Customer;

public class CustomerRestaurantOrderDto
{
    public Guid Id { get; set; }
    public string Title { get; set; }
}
