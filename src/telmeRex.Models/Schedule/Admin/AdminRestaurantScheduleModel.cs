/*
 * Restaurant schedule input; Program sends days 0 to 6 with 00:00 to 23:59.
 */
namespace telmeRex.Models.Schedule.Admin;

public class AdminRestaurantScheduleModel
{
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public int[] Days { get; set; }
    public TimeOnly TimeFrom { get; set; }
    public TimeOnly TimeTo { get; set; }
}
