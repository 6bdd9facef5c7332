/*
 * Restaurant promotion: an optional date range, a type, a distribution, a condition and an
 * exception, each with its own data object, a period mode and product types. Weekly time windows
 * live in PromoSchedule rows.
 */
using telmeRex.Models.Promo.Common;
using System;
using System.Collections.Generic;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class Promo
{
    public Promo()
    {
        PromoSchedules = new HashSet<PromoSchedule>();
    }
    public Guid Id { get; set; }
    public Guid RestaurantId { get; set; }
    /// <summary>
    /// Both bounds are nullable, so either end of the range can be left open.
    /// </summary>
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public PromoType Type { get; set; }
    public PromoTypeData TypeData { get; set; }
    public PromoDistributing Distributing { get; set; }
    public PromoConditionType ConditionType { get; set; }
    public PromoConditionData ConditionData { get; set; }
    public PromoExceptionType ExceptionType { get; set; }
    public PromoExceptionData ExceptionData { get; set; }
    public bool IsDeleted { get; set; }
    public PeriodMode PeriodMode { get; set; }
    public List<ProductType> ProductTypes { get; set; }
    public virtual Restaurant Restaurant { get; set; }
    public virtual ICollection<PromoSchedule> PromoSchedules { get; set; }
}
