/*
 * Order status as an integer code paired with a message.
 */
namespace telmeRex.Models.Order.Customer;

public class CustomerOrderStatusOrderDto
{
    public int Status { get; set; }
    public string Message { get; set; }
}
