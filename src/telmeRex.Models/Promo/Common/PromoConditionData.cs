/*
 * Promo condition data holding a minimum order sum.
 */
namespace telmeRex.Models.Promo.Common;

public class PromoConditionData
{
    public int MinOrderSum { get; set; }
}
