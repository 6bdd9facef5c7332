/*
 * Join row between a dish and a category, with its own id, timestamps and soft-delete flag. Dish
 * updates reuse the row of any category that stays.
 */
using System;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class DishCategory
{
    public Guid Id { get; set; }
    public Guid DishId { get; set; }
    public Guid CategoryId { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
    public virtual Dish Dish { get; set; }
    public virtual Category Category { get; set; }
}
