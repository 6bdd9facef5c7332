/*
 * Admin input pairing restaurant ids with organization ids; both lists start empty.
 */
namespace telmeRex.Models.AllowedRestaurant.Admin;

public class AdminAllowedRestaurantCreateModel
{
    public List<Guid> RestaurantsIds { get; set; } = new();
    public List<Guid> OrganizationIds { get; set; } = new();
}
