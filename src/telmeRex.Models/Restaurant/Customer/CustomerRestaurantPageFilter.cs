/*
 * Customer restaurant search. It takes a point as non-nullable Lat and Lng (0 when unset), a
 * delivery mode, optional rating, price, gift and discount bounds, text search, and list filters
 * that start empty; Program sends page 1 with count 10.
 */
using telmeRex.Models.Restaurant.Common;

namespace telmeRex.Models.Restaurant.Customer;

public class CustomerRestaurantPageFilter
{
    public double Lat { get; set; }
    public double Lng { get; set; }
    public DeliveryType DeliveryType { get; set; }
    public string OrderBy { get; set; }
    public List<Guid> Categories { get; set; } = new();
    public List<int> Kitchens { get; set; } = new();
    public float? RatingMin { get; set; }
    public float? RatingMax { get; set; }
    public int? PriceMin { get; set; }
    public int? PriceMax { get; set; }
    public bool? HasGift { get; set; }
    public bool? HasDiscount { get; set; }
    public string? Search { get; set; }
    public int Page { get; set; }
    public int Count { get; set; }
}
