/*
 * Restaurant local time together with an active period's start and end, all as offsets.
 */
namespace telmeRex.Models.Category.Customer;

public class ActivePeriodDto
{
    public DateTimeOffset RestaurantDateTime { get; set; }
    public DateTimeOffset DateTimeFrom { get; set; }
    public DateTimeOffset DateTimeTo { get; set; }
}
