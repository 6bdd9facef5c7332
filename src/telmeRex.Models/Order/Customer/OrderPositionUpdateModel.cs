/*
 * Order position update input that changes only the count.
 */
namespace telmeRex.Models.Order.Customer;

public class OrderPositionUpdateModel
{
    public int Count { get; set; }
}
