/*
 * Customer category paging: optional text search with page and count.
 */
namespace telmeRex.Models.Category.Customer;

public class CustomerCategoryPageFilter
{
    public string? Search { get; set; }
    public int Page { get; set; }
    public int Count { get; set; }
}
