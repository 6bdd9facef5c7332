/*
 * Dish entry within a category: price and count, dish and category deletion and visibility flags,
 * and the category's schedules.
 */
using telmeRex.Models.Category.Common;

namespace telmeRex.Models.Dish.Common;

public class DishCategoryItem
{
    public Guid DishId { get; set; }
    public string Title { get; set; }
    public int Price { get; set; }
    public int Count { get; set; }
    public bool IsDeleted { get; set; }
    public bool IsHidden { get; set; }
    public bool CategoryIsDeleted { get; set; }
    public List<CategorySchedule> CategorySchedule { get; set; }
}
