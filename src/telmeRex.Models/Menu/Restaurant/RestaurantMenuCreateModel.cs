/*
 * Menu creation input; DateTo is optional, and Program sets DateFrom one day back.
 */
namespace telmeRex.Models.Menu.Restaurant;

public class RestaurantMenuCreateModel
{
    public Guid RestaurantId { get; set; }
    public string Title { get; set; }
    public bool IsActive { get; set; }
    public DateTime DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
}
