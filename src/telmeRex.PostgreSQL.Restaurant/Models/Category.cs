/*
 * Menu category row tied to one menu by MenuId, carrying its own schedule list and an IsDeleted
 * flag. Dishes link to it many-to-many through DishCategory rows.
 */
using telmeRex.Models.Category.Common;
using System;
using System.Collections.Generic;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class Category
{
    public Category()
    {
        // The set starts empty so dish links can be added to a new category without a null check.
        DishCategories = new HashSet<DishCategory>();
    }
    public Guid Id { get; set; }
    public Guid MenuId { get; set; }
    public string Title { get; set; }
    public string Code { get; set; }
    public int? Sort { get; set; }
    public string Description { get; set; }
    public List<CategorySchedule> Schedule { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
    public virtual Menu Menu { get; set; }
    public virtual ICollection<DishCategory> DishCategories { get; set; }
}
