/*
 * Email delivery settings type in the restaurant common models.
 */
namespace telmeRex.Models.Restaurant.Common;

public class EmailDeliverySettingsBase
{
}
