/*
 * Customer rating input holding a single integer value.
 */
namespace telmeRex.Models.Order.Customer;

public class CustomerOrderRatingCreateModel
{
    public int Value { get; set; }
}
