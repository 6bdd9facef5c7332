/*
 * Integration type and settings applied to a list of restaurant ids.
 */
namespace telmeRex.Models.Restaurant.Common;

public class IntegrationRestaurantSettings
{
    public string IntegrationType { get; set; }
    public List<Guid> RestaurantIds { get; set; }
    public ApiDeliverySettingsBase Settings { get; set; }
}
