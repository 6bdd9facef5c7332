/*
 * One import record for a single dish: its menu start date, category, dish fields and price, with
 * parameters as name/value pairs that start as an empty list.
 */
namespace telmeRex.Models.Menu.Restaurant;

public class RestaurantMenuImportItem
{
    public DateTime DateFrom { get; set; }
    public string Category { get; set; }
    public string DishTitle { get; set; }
    public string DishStructure { get; set; }
    public string DishCode { get; set; }
    public int DishPrice { get; set; }
    public List<(string Param, string Value)> DishParams { get; set; } = new();
}
