/*
 * Time-of-day period with a required start and end.
 */
namespace telmeRex.Models.Restaurant.Customer;

public class CustomerSchedulePeriod
{
    public TimeOnly TimeFrom { get; set; }
    public TimeOnly TimeTo { get; set; }
}
