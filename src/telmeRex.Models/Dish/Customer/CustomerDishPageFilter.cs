/*
 * Customer dish paging, optionally narrowed to a category and a search text.
 */
namespace telmeRex.Models.Dish.Customer;

public class CustomerDishPageFilter
{
    public Guid? CategoryId { get; set; }
    public string? Search { get; set; }
    public int Page { get; set; }
    public int Count { get; set; }
}
