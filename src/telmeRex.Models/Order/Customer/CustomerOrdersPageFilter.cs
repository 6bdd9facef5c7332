/*
 * Customer order paging with optional latitude, longitude and address filters.
 */
namespace telmeRex.Models.Order.Customer;

public class CustomerOrdersPageFilter
{
    public double? Lat { get; set; }
    public double? Lng { get; set; }
    public string? Address { get; set; }
    public int Page { get; set; }
    public int Count { get; set; }
}
