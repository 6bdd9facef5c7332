/*
 * Test helpers that insert rows straight through the context and save before returning, so callers
 * get back entities that already have their generated keys.
 */
using NetTopologySuite.Geometries;
using telmeRex.Models.Restaurant.Common;
using telmeRex.PostgreSQL.Restaurant.Context;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Tests;

/// <summary>Rows that tests need before the job under test: saved straight through the context.</summary>
public static class Seed
{
    public static async Task<Models.Restaurant> RestaurantAsync(TelmeRexContext context,
        Action<Models.Restaurant>? configure = null)
    {
        // Brand and title each carry a new GUID, so every call yields a distinct restaurant under
        // its own brand.
        var restaurant = new Models.Restaurant
        {
            Brand = new Brand { Title = "Brand " + Guid.NewGuid() },
            Title = "Restaurant " + Guid.NewGuid(),
            Address = "Tverskaya 1",
            IsActive = true,
            HasDelivery = true,
            Kitchens = [1],
            TimeZone = 3,
            TakeAwayPoint = new Point(37.6, 55.75),
            TakeAwaySettings = new CommonRestaurantTakeAwaySettings { TakeAwayPreparationTime = 15, TakeAwayMinOrderSum = 300 },
            Settings = new CommonRestaurantSettings { LegalName = "LLC", Phone = "+7", Inn = "77", Ogrn = "10" }
        };
        // Runs before saving, so a caller can override fields, for example to reuse another
        // restaurant's brand.
        configure?.Invoke(restaurant);
        context.Add(restaurant);
        await context.SaveChangesAsync();
        return restaurant;
    }

    /// <summary>An active menu started yesterday, with one category holding dishes of the given codes and prices.</summary>
    public static async Task<(Menu Menu, Category Category, Dish[] Dishes)> MenuAsync(TelmeRexContext context,
        Guid restaurantId, params (string Code, int Price)[] dishes)
    {
        var menu = new Menu { RestaurantId = restaurantId, Title = "Menu", IsActive = true, DateFrom = DateTime.UtcNow.AddDays(-1) };
        var category = new Category { Menu = menu, Title = "Category" };
        // Each dish is titled after its code.
        var items = dishes.Select(x => new Dish { Title = "Dish " + x.Code, Code = x.Code, Price = x.Price }).ToArray();
        foreach (var dish in items)
        {
            category.DishCategories.Add(new DishCategory { Category = category, Dish = dish });
        }

        // Adding the category is enough. The menu and the dishes are reached through its
        // navigations and inserted by the same SaveChanges.
        context.Add(category);
        await context.SaveChangesAsync();
        return (menu, category, items);
    }
}
