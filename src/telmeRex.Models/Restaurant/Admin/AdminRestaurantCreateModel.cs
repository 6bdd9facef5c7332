/*
 * Admin input creating a restaurant under a brand, with delivery and active flags.
 */
namespace telmeRex.Models.Restaurant.Admin;

public class AdminRestaurantCreateModel
{
    public Guid BrandId { get; set; }
    public string Title { get; set; }
    public string Address { get; set; }
    public bool HasDelivery { get; set; }
    public bool IsActive { get; set; }
}
