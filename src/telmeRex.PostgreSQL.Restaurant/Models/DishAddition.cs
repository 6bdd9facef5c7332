/*
 * Join row linking an addition dish (DishId) to the parent dish (ParentDishId); both ends are Dish
 * rows.
 */
using System;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class DishAddition
{
    public Guid Id { get; set; }
    public Guid DishId { get; set; }
    public Guid ParentDishId { get; set; }
    public virtual Dish Dish { get; set; }
    public virtual Dish ParentDish { get; set; }
}
