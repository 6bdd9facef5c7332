/*
 * Brand summary embedded in restaurant responses: id and title.
 */
namespace telmeRex.Models.Restaurant.Common;

public class CommonRestaurantBrandDto
{
    public Guid Id { get; set; }
    public string Title { get; set; }
}
