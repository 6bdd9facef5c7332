/*
 * Availability rule made of day numbers with optional start and end times.
 */
namespace telmeRex.Models.Category.Common;

public class CategorySchedule
{
    public int[] Days { get; set; }
    public TimeOnly? TimeFrom { get; set; }
    public TimeOnly? TimeTo { get; set; }
}
