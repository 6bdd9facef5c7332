/*
 * One line of an order: a dish, a quantity and a price stored on this row, separate from
 * Dish.Price.
 */
using System;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class OrderPosition
{
    public Guid Id { get; set; }
    public Guid DishId { get; set; }
    public Guid OrderId { get; set; }
    public int Count { get; set; }
    public int Price { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
    public virtual Dish Dish { get; set; }
    public virtual Order Order { get; set; }
}
