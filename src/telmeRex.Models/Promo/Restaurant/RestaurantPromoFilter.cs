/*
 * Promo query filter; promo and product types are raw int lists, every list starts empty, and
 * UsePagination sits beside Page and Count.
 */
namespace telmeRex.Models.Promo.Restaurant;

public class RestaurantPromoFilter
{
    public Guid? UserId { get; set; }
    public Guid? RestaurantId { get; set; }
    public List<Guid> RestaurantIds { get; set; } = new();
    public bool IsActual { get; set; }
    public DateTime? From { get; set; }
    public DateTime? To { get; set; }
    public List<int> PromoTypes { get; set; } = new();
    public List<int> ProductTypes { get; set; } = new();
    public bool UsePagination { get; set; }
    public int Page { get; set; }
    public int Count { get; set; }
}
