/*
 * Input for creating a menu category; Schedule has no initializer, and Program passes an empty
 * list.
 */
using telmeRex.Models.Category.Common;

namespace telmeRex.Models.Category.Restaurant;

public class RestaurantCategoryCreateModel
{
    public Guid MenuId { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string Code { get; set; }
    public int? Sort { get; set; }
    public List<CategorySchedule> Schedule { get; set; }
}
