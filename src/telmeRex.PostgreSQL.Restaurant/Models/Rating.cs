/*
 * A user's integer rating of one order, tied to both the order and its restaurant, with creation
 * and update times.
 */
using System;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class Rating
{
    public Guid Id { get; set; }
    public Guid RestaurantId { get; set; }
    public Guid OrderId { get; set; }
    public Guid UserId { get; set; }
    public int Value { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public virtual Restaurant Restaurant { get; set; }
    public virtual Order Order { get; set; }
}
