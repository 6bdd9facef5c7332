/*
 * Seeds a PostgreSQL database end to end and prints what the repositories return. It opens one
 * context from an environment variable, applies migrations, and creates a brand, restaurant,
 * schedule, zone, menu, category and two dishes. It then searches restaurants from two points and
 * places an order. Every repository shares that single context, and each call is awaited before
 * the next, because a DbContext runs only one operation at a time. Each step uses ids returned by
 * an earlier one, so the creation order cannot be shuffled.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using telmeRex.Models.Brand.Admin;
using telmeRex.Models.Category.Restaurant;
using telmeRex.Models.Common;
using telmeRex.Models.Dish.Restaurant;
using telmeRex.Models.Menu.Restaurant;
using telmeRex.Models.Order.Common;
using telmeRex.Models.Order.Customer;
using telmeRex.Models.Restaurant.Admin;
using telmeRex.Models.Restaurant.Common;
using telmeRex.Models.Restaurant.Customer;
using telmeRex.Models.Schedule.Admin;
using telmeRex.Models.Zone.Common;
using telmeRex.PostgreSQL.Restaurant.Context;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Repositories;
using telmeRex.Shared.Enums;

// Fails at once when the variable is unset, before any database work, and the message names the
// script to source.
var connectionString = Environment.GetEnvironmentVariable("TELMEREX_CONNECTION_STRING")
    ?? throw new InvalidOperationException("Set TELMEREX_CONNECTION_STRING (. scripts/start-db.sh)");
// UseNetTopologySuite turns on Npgsql's spatial type mapping, and await using disposes the context
// when the program ends.
await using var context = new TelmeRexContext(new DbContextOptionsBuilder<TelmeRexContext>()
    .UseNpgsql(connectionString, x => x.UseNetTopologySuite()).Options);
// Applies pending migrations first so the tables exist before any repository touches them.
await context.Database.MigrateAsync();

// Wraps the image settings as IOptions for the two repositories that take them.
var images = Options.Create(new ImageSettings { UrlPath = "https://images.example/" });
var restaurants = new RestaurantRepository(context, images);
var dishes = new DishRepository(context, images);
var orders = new OrderRepository(context);

// The UTC timestamp makes each run's brand title, and below it the restaurant title, differ from
// those of earlier runs.
var brand = await new BrandRepository(context).CreateBrandAsync(new AdminBrandCreate { Title = $"Brand {DateTime.UtcNow:O}" });
var restaurant = await restaurants.CreateRestaurantAsync(new AdminRestaurantCreateModel
{
    BrandId = brand.Id, Title = $"Pizza {DateTime.UtcNow:HHmmss.fff}", Address = "Tverskaya 1", HasDelivery = true, IsActive = true
});
await restaurants.CreateRestaurantScheduleAsync(restaurant.Id, new AdminRestaurantScheduleModel
{
    Days = [0, 1, 2, 3, 4, 5, 6], TimeFrom = TimeOnly.MinValue, TimeTo = new TimeOnly(23, 59)
});
var zone = await new ZoneRepository(context).CreateZoneAsync(new ZoneCreateModel
{
    RestaurantId = restaurant.Id, Center = new Center { Lng = 37.6f, Lat = 55.75f, Radius = 0.05f },
    DeliveryTime = 40, MinOrderSum = 500, Price = 100, Days = [0, 1, 2, 3, 4, 5, 6]
});

var menu = await new MenuRepository(context).CreateMenuAsync(new RestaurantMenuCreateModel
{
    RestaurantId = restaurant.Id, Title = "Main menu", IsActive = true, DateFrom = DateTime.UtcNow.AddDays(-1)
});
var category = await new CategoryRepository(context).CreateCategoryAsync(new RestaurantCategoryCreateModel
{
    MenuId = menu.Id, Title = "Pizza", Schedule = []
});
var margherita = await dishes.CreateDishAsync(new RestaurantDishCreateModel { Title = "Margherita", Price = 450, Categories = [category.Id] });
var pepperoni = await dishes.CreateDishAsync(new RestaurantDishCreateModel { Title = "Pepperoni", Price = 520, Categories = [category.Id] });

// Two points are tried against the zone centred at 37.6, 55.75: the first is 0.01 and 0.001 away
// from it, the second far off.
foreach (var (name, lng, lat) in new[] { ("inside the zone", 37.61, 55.751), ("outside the zone", 30.3, 59.94) })
{
    // Search is set to this run's restaurant title, and the customer id is a fresh random Guid.
    var found = await restaurants.GetRestaurantsAsync(new CustomerRestaurantPageFilter
    {
        Lng = lng, Lat = lat, DeliveryType = DeliveryType.Delivery, Search = restaurant.Title, Page = 1, Count = 10
    }, Guid.NewGuid(), DateTime.UtcNow);
    Console.WriteLine($"Restaurants {name}: {found.Total}");
    foreach (var item in found.Items)
    {
        Console.WriteLine($"  {item.Title}, delivery in {item.MinDeliveryTime} min");
    }
}

var order = await orders.CreateOrderAsync(new CustomerOrderCreateModel
{
    RestaurantId = restaurant.Id, DeliveryType = DeliveryType.Delivery, Address = "Tverskaya 7",
    Coordinates = new ZonePoint(37.61, 55.751), Date = DateTime.UtcNow.AddHours(1), Phone = "+70000000000", Persons = 2
}, [
    new CustomerOrderPositionItem { DishId = margherita.Id, Price = margherita.Price, Count = 2 },
    new CustomerOrderPositionItem { DishId = pepperoni.Id, Price = pepperoni.Price, Count = 1 }
], zone.Id, Guid.NewGuid());
// The numeric Status is cast to OrderState before its description is looked up.
Console.WriteLine($"Order {order.Id}: {((OrderState)order.Status).GetEnumDescription()}");

order = await orders.CreateOrderFromDraftAsync(order);
// If the positions keep the prices passed in, the total is 450 × 2 + 520 × 1 = 1420.
Console.WriteLine($"Order {order.Id}: {((OrderState)order.Status).GetEnumDescription()}, " +
                  $"total {order.OrderPositions.Sum(x => x.Price * x.Count)}");
