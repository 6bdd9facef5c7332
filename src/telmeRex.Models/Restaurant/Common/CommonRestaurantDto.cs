/*
 * Minimal restaurant summary: id, title, address, active flag and an integer time zone value.
 */
namespace telmeRex.Models.Restaurant.Common;

public class CommonRestaurantDto
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public string Address { get; set; }
    public bool IsActive { get; set; }
    public int TimeZone { get; set; }
}
