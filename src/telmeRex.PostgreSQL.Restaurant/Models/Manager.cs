/*
 * Manager account entity: a user link, username and password fields, personal names, a role, an
 * update time and a soft-delete flag. The managed restaurants are reached through
 * RestaurantManager join rows, which start as an empty set.
 */
using System;
using System.Collections.Generic;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class Manager
{
    public Manager()
    {
        RestaurantManagers = new HashSet<RestaurantManager>();
    }
    public Guid Id { get; set; }
    public Guid UserId { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public Role Role { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
    public virtual ICollection<RestaurantManager> RestaurantManagers { get; set; }
}
