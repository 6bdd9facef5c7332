/*
 * Named dish parameter value with its own id, as customers see it.
 */
namespace telmeRex.Models.Dish.Customer;

public class CustomerDishDtoParam
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Value { get; set; }
}
