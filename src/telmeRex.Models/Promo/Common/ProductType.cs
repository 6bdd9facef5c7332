/*
 * Enum of product kinds listed by the promo create and DTO models.
 */
namespace telmeRex.Models.Promo.Common;

public enum ProductType
{
}
