/*
 * One day number with its list of time periods.
 */
namespace telmeRex.Models.Restaurant.Customer;

public class CustomerRestaurantScheduleDto
{
    public int Day { get; set; }
    public List<CustomerSchedulePeriod> Periods { get; set; }
}
