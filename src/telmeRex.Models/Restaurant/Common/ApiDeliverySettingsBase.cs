/*
 * Delivery integration settings that name their integration type as a string.
 */
namespace telmeRex.Models.Restaurant.Common;

public class ApiDeliverySettingsBase
{
    public string IntegrationType { get; set; }
}
