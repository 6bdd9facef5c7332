/*
 * Links a manager to a restaurant. ManagerId and BrandId are nullable, so a row can name a
 * restaurant without either; it also has timestamps and an IsDeleted flag.
 */
using System;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class RestaurantManager
{
    public Guid Id { get; set; }
    public Guid? ManagerId { get; set; }
    public Guid RestaurantId { get; set; }
    public Guid? BrandId { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
    public virtual Manager Manager { get; set; }
    public virtual Restaurant Restaurant { get; set; }
    public virtual Brand Brand { get; set; }
}
