/*
 * Menu of one restaurant, valid from DateFrom with a nullable DateTo, holding its categories and a
 * stored integer AvgPrice. In the averaging tests, AvgPrice is the mean price of the visible,
 * non-addition dishes in the menu's live categories, and MenuRepository recomputes it.
 */
using System;
using System.Collections.Generic;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class Menu
{
    public Menu()
    {
        Categories = new HashSet<Category>();
    }
    public Guid Id { get; set; }
    public Guid RestaurantId { get; set; }
    public string Title { get; set; }
    public int AvgPrice { get; set; }
    public bool IsActive { get; set; }
    public bool IsSpecial { get; set; }
    public DateTime DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
    public virtual Restaurant Restaurant { get; set; }
    public virtual ICollection<Category> Categories { get; set; }
}
