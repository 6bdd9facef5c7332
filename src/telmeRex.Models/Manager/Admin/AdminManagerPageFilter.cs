/*
 * Admin manager paging, optionally narrowed by brand or restaurant id.
 */
namespace telmeRex.Models.Manager.Admin;

public class AdminManagerPageFilter
{
    public Guid? BrandId { get; set; }
    public Guid? RestaurantId { get; set; }
    public int Page { get; set; }
    public int Count { get; set; }
}
