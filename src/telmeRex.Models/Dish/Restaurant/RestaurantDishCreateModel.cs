/*
 * Dish creation input; the three lists start empty, so omitted categories, additions or params
 * arrive as empty lists, not null.
 */
namespace telmeRex.Models.Dish.Restaurant;

public class RestaurantDishCreateModel
{
    public string Title { get; set; }
    public string Description { get; set; }
    public int Price { get; set; }
    public bool IsAddition { get; set; }
    public bool IsHidden { get; set; }
    public List<Guid> Categories { get; set; } = new();
    public List<Guid> Additions { get; set; } = new();
    public List<RestaurantDishParam> Params { get; set; } = new();
}
