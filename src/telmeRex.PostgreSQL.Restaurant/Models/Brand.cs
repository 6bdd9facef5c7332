/*
 * Brand entity grouping restaurants, with audit timestamps and a soft-delete flag. The constructor
 * starts Restaurants as an empty set, so restaurants can be added before anything is loaded.
 */
using System;
using System.Collections.Generic;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class Brand
{
    public Brand()
    {
        Restaurants = new HashSet<Restaurant>();
    }
    public Guid Id { get; set; }
    public string Title { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
    public virtual ICollection<Restaurant> Restaurants { get; set; }
}
