/*
 * One text name/value parameter of a dish, with timestamps but no soft-delete flag; dish updates
 * replace the whole set.
 */
using System;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class DishParam
{
    public Guid Id { get; set; }
    public Guid DishId { get; set; }
    public string Param { get; set; }
    public string Value { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public virtual Dish Dish { get; set; }
}
