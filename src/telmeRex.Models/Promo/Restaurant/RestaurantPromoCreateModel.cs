/*
 * Promo creation input that can target several restaurants. It has optional date bounds, a type
 * and a condition each paired with a data object, a period mode and product kinds; the lists start
 * empty.
 */
using telmeRex.Models.Promo.Common;

namespace telmeRex.Models.Promo.Restaurant;

public class RestaurantPromoCreateModel
{
    public List<Guid> RestaurantIds { get; set; } = new();
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public PromoType Type { get; set; }
    public PromoTypeData TypeData { get; set; }
    public PromoConditionType ConditionType { get; set; }
    public PromoConditionData ConditionData { get; set; }
    public PeriodMode PeriodMode { get; set; }
    public List<ProductType> ProductTypes { get; set; } = new();
}
