/*
 * Weekly window for a promo: the days listed in Days, between TimeFrom and TimeTo as times of day.
 */
using System;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class PromoSchedule
{
    public Guid Id { get; set; }
    public Guid PromoId { get; set; }
    public int[] Days { get; set; }
    public TimeOnly TimeFrom { get; set; }
    public TimeOnly TimeTo { get; set; }
    public bool IsDeleted { get; set; }
    public virtual Promo Promo { get; set; }
}
