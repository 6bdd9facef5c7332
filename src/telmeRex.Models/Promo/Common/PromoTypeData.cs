/*
 * Type-specific data object carried by the promo create and DTO models.
 */
namespace telmeRex.Models.Promo.Common;

public class PromoTypeData
{
}
