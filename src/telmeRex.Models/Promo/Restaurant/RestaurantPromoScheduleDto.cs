/*
 * One promo schedule row: day numbers and a required TimeOnly window, tied to PromoId.
 */
namespace telmeRex.Models.Promo.Restaurant;

public class RestaurantPromoScheduleDto
{
    public Guid Id { get; set; }
    public Guid PromoId { get; set; }
    public int[] Days { get; set; }
    public TimeOnly TimeFrom { get; set; }
    public TimeOnly TimeTo { get; set; }
    public bool IsDeleted { get; set; }
}
