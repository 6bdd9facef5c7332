/*
 * Short restaurant summary embedded in menu responses: id, title and address.
 */
namespace telmeRex.Models.Menu.Restaurant;

public class RestaurantRestMenuDto
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public string Address { get; set; }
}
