/*
 * Menu update input: the create fields without RestaurantId.
 */
namespace telmeRex.Models.Menu.Restaurant;

public class RestaurantMenuUpdateModel
{
    public string Title { get; set; }
    public bool IsActive { get; set; }
    public DateTime DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
}
