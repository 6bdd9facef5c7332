/*
 * Paged menu query for one restaurant, with optional from and to dates.
 */
namespace telmeRex.Models.Menu.Restaurant;

public class RestaurantMenuPageFilter
{
    public Guid RestaurantId { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public int Page { get; set; }
    public int Count { get; set; }
}
