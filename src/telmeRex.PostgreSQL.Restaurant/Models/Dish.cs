/*
 * Dish entity with price, image, code, and hidden and addition flags, linked to categories,
 * parameters and order positions. DishAdditions and Additions both hold DishAddition rows, one
 * collection for each end of the link between a dish and its parent dish (DishId and
 * ParentDishId).
 */
using System;
using System.Collections.Generic;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class Dish
{
    /// <summary>
    /// Every collection starts empty, so navigation code can add items to a new dish without null
    /// checks.
    /// </summary>
    public Dish()
    {
        DishCategories = new HashSet<DishCategory>();
        DishParams = new HashSet<DishParam>();
        OrderPositions = new HashSet<OrderPosition>();
        DishAdditions = new HashSet<DishAddition>();
        Additions = new HashSet<DishAddition>();
    }
    public Guid Id { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string Code { get; set; }
    public int Price { get; set; }
    public string Image { get; set; }
    public bool IsAddition { get; set; }
    public bool IsHidden { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
    public virtual ICollection<DishCategory> DishCategories { get; set; }
    public virtual ICollection<DishParam> DishParams { get; set; }
    public virtual ICollection<OrderPosition> OrderPositions { get; set; }
    public virtual ICollection<DishAddition> DishAdditions { get; set; }
    public virtual ICollection<DishAddition> Additions { get; set; }
}
