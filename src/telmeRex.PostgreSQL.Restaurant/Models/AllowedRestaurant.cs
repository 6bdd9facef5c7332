/*
 * Links an organisation to a restaurant. In the catalogue tests, an organisation with such links
 * sees only the linked restaurants.
 */
using System;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class AllowedRestaurant
{
    public Guid Id { get; set; }
    public Guid OrganisationId { get; set; }
    public Guid RestaurantId { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
    public virtual Restaurant Restaurant { get; set; }
}
