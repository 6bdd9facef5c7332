/*
 * Legal and contact details as a record, so instances compare by value.
 */
namespace telmeRex.Models.Restaurant.Common;

public record CommonRestaurantSettings
{
    public string LegalName { get; set; }
    public string Phone { get; set; }
    public string Inn { get; set; }
    public string Ogrn { get; set; }
}
