/*
 * Restaurant page for customers: images, name, address, kitchen codes, minimum delivery time and
 * order sum, average price and rating, discount and gift flags, and a per-day schedule. It also
 * has the legal fields that CommonRestaurantSettings holds.
 */
namespace telmeRex.Models.Restaurant.Customer;

public class CustomerRestaurantDetailsDto
{
    public string Logo { get; set; }
    public string Background { get; set; }
    public string Name { get; set; }
    public string Address { get; set; }
    public int[] Kitchens { get; set; }
    public int MinDeliveryTime { get; set; }
    public int MinOrderSum { get; set; }
    public int AvgPrice { get; set; }
    public float AvgRating { get; set; }
    public bool HasDiscount { get; set; }
    public bool HasGift { get; set; }
    public IEnumerable<CustomerRestaurantScheduleDto> Schedule { get; set; }
    public string LegalName { get; set; }
    public string Phone { get; set; }
    public string Inn { get; set; }
    public string Ogrn { get; set; }
}
