/*
 * Promo as returned to restaurant users for one restaurant, with its name and address. Type,
 * condition and exception each come as a kind plus a data object, alongside distribution, period
 * mode, product kinds and schedule rows.
 */
using telmeRex.Models.Promo.Common;

namespace telmeRex.Models.Promo.Restaurant;

public class RestaurantPromoDto
{
    public Guid Id { get; set; }
    public Guid RestaurantId { get; set; }
    public string RestaurantName { get; set; }
    public string RestaurantAddress { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public PromoType Type { get; set; }
    public PromoTypeData TypeData { get; set; }
    public PromoDistributing Distributing { get; set; }
    public PromoConditionType ConditionType { get; set; }
    public PromoConditionData ConditionData { get; set; }
    public PromoExceptionType ExceptionType { get; set; }
    public PromoExceptionData ExceptionData { get; set; }
    public PeriodMode PeriodMode { get; set; }
    public List<ProductType> ProductTypes { get; set; }
    /// <summary>
    /// Each schedule row has day numbers, a TimeOnly window and its own deletion flag, separate
    /// from the promo's IsDeleted.
    /// </summary>
    public IEnumerable<RestaurantPromoScheduleDto> Schedule { get; set; }
    public bool IsActive { get; set; }
    public bool IsDeleted { get; set; }
}
