/*
 * Restaurant opening window: an optional date range with either end nullable, the listed days, and
 * a daily span from TimeFrom to TimeTo.
 */
using System;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class RestaurantSchedule
{
    public Guid Id { get; set; }
    public Guid RestaurantId { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public int[] Days { get; set; }
    public TimeOnly TimeFrom { get; set; }
    public TimeOnly TimeTo { get; set; }
    public bool IsDeleted { get; set; }
    public virtual Restaurant Restaurant { get; set; }
}
