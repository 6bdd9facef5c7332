/*
 * One image of a restaurant: its Source string and owning RestaurantId.
 */
using System;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class RestaurantImage
{
    public Guid Id { get; set; }
    public Guid RestaurantId { get; set; }
    public string Source { get; set; }
    public virtual Restaurant Restaurant { get; set; }
}
