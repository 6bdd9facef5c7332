/*
 * One order line; Program totals an order by summing Price times Count.
 */
namespace telmeRex.Models.Order.Customer;

public class CustomerOrderPositionItem
{
    public Guid Id { get; set; }
    public Guid DishId { get; set; }
    public string Title { get; set; }
    public int Price { get; set; }
    public int Count { get; set; }
}
