/*
 * Tests the customer side of OrderRepository against one seeded zone: creating a draft, confirming
 * it, joining another customer into its group, and filtered listing. It also covers editing
 * positions, changing order fields and statuses, rating, and deletion. SeedAsync gives each test
 * its own restaurant, two dishes and a square delivery zone that contains the order coordinates
 * used.
 */
using Microsoft.EntityFrameworkCore;
using NetTopologySuite.Geometries;
using telmeRex.Models.Common;
using telmeRex.Models.Order.Common;
using telmeRex.Models.Order.Customer;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.PostgreSQL.Restaurant.Repositories;

namespace telmeRex.PostgreSQL.Restaurant.Tests;

[Collection(DbCollection.Name)]
public class OrderTests(DbFixture fixture)
{
    [Fact]
    public async Task CustomerCreatesConfirmsListsAndJoinsAnOrder()
    {
        var (zone, dishes) = await SeedAsync();
        var customer = Guid.NewGuid();
        var repository = new OrderRepository(fixture.CreateContext());
        // Each dish gets a position with count 2 at its own price. The order is created as a draft
        // under the given zone and customer.
        var draft = await repository.CreateOrderAsync(new CustomerOrderCreateModel
        {
            RestaurantId = zone.RestaurantId, Address = "Arbat 5", AddressDetails = new AddressDetails(),
            Coordinates = new ZonePoint(37.6, 55.75), Date = DateTime.UtcNow.AddHours(2), Phone = "+7", Persons = 2
        }, dishes.Select(x => new CustomerOrderPositionItem { DishId = x.Id, Count = 2, Price = x.Price }), zone.Id, customer);

        var order = await repository.GetOrderAsync(draft.Id, true, true);
        Assert.Equal((byte)OrderState.Draft, order!.Status);
        Assert.Equal(2, order.OrderPositions.Count);
        // A group id is assigned at creation, and later joins hang off it.
        Assert.NotEqual(Guid.Empty, order.GroupId);
        Assert.NotNull(order.AddressDetails);
        // ZonePoint takes longitude then latitude, so the latitude 55.75 ends up in the point's Y.
        Assert.Equal(55.75, order.Coordinates!.Y);
        await repository.CreateOrderFromDraftAsync(order);

        await using var context = fixture.CreateContext();
        repository = new OrderRepository(context);
        // Read with both flags false, the order comes back without its positions.
        Assert.Empty((await repository.GetOrderAsync(draft.Id, false, false))!.OrderPositions);
        // Confirming adds a Created status row after the original Draft row rather than replacing
        // it.
        Assert.Equal([OrderState.Draft, OrderState.Created],
            context.OrderStatus.Where(x => x.OrderId == draft.Id).OrderBy(x => x.CreatedAt).Select(x => (OrderState)x.Status));

        var group = await repository.GetGroupOrderAsync(order.GroupId);
        // A second customer joins the group with one position, reusing the group order's address,
        // date, restaurant, zone and coordinates.
        var joined = await repository.JoinToOrderAsync(group!.GroupId, new CustomerOrderJoinModel { Phone = "+8" },
            [new CustomerOrderPositionItem { DishId = dishes[0].Id, Count = 1, Price = 10 }], group.Address, group.Date,
            group.RestaurantId, group.ZoneId!.Value, Guid.NewGuid(), group.Coordinates!);
        // The group lookup returns the original draft order.
        Assert.Equal(draft.Id, group.Id);
        Assert.Equal((byte)OrderState.Created, joined.Status);
        Assert.Equal(order.GroupId, joined.GroupId);

        // The upper-cased address still matches, so the address filter ignores case. The page
        // holds only the first customer's order, not the joined one.
        var page = await repository.GetOrdersAsync(
            new CustomerOrdersPageFilter { Lat = 55.75, Lng = 37.6, Address = "ARBAT 5", Page = 1, Count = 10 }, customer);
        var dto = Assert.Single(page.Items);
        // The delivery time 45 comes from the zone, and the status message is the Created
        // description; the two positions are from creation.
        Assert.Equal((zone.Restaurant.Title, "Создан", 45, 2), (dto.Restaurant.Title, dto.OrderStatus.Message, dto.DeliveryTime,
            dto.Positions.Count()));
        Assert.Equal(dishes[0].Title, dto.Positions.Single(x => x.Price == 100).Title);
        // A point far from the order's coordinates finds nothing, and so does a different address.
        Assert.Empty((await repository.GetOrdersAsync(new CustomerOrdersPageFilter { Lat = 50, Lng = 30, Page = 1, Count = 10 }, customer)).Items);
        Assert.Empty((await repository.GetOrdersAsync(new CustomerOrdersPageFilter { Address = "Other", Page = 1, Count = 10 }, customer)).Items);
    }

    [Fact]
    public async Task CustomerEditsPositionsStatusesAndRatesAnOrder()
    {
        var (zone, dishes) = await SeedAsync();
        var customer = Guid.NewGuid();
        var id = (await new OrderRepository(fixture.CreateContext()).CreateOrderAsync(new CustomerOrderCreateModel
        {
            RestaurantId = zone.RestaurantId, Address = "Arbat 7", Coordinates = new ZonePoint(37.6, 55.75), Date = DateTime.UtcNow
        }, [new CustomerOrderPositionItem { DishId = dishes[0].Id, Count = 1, Price = 100 }], zone.Id, customer)).Id;
        await using var context = fixture.CreateContext();
        var repository = new OrderRepository(context);

        Assert.False(await repository.IsExistOrderDishAsync(id, dishes[1].Id));
        // Adds the second dish at price 200 and count 1, then checks the position links back to
        // its order and dish.
        var added = await repository.AddPositionToOrderAsync(id, dishes[1].Id, 200, 1);
        Assert.True(await repository.IsExistOrderDishAsync(id, dishes[1].Id));
        var position = await repository.GetOrderPositionAsync(added.Id);
        Assert.Equal((id, dishes[1].Title), (position!.Order.Id, position.Dish.Title));
        await repository.UpdateOrderPositionAsync(position, new OrderPositionUpdateModel { Count = 3 });
        Assert.Equal(3, (await context.OrderPosition.SingleAsync(x => x.Id == added.Id)).Count);
        Assert.True(await repository.DeleteOrderPositionAsync(position));
        Assert.False(await repository.IsExistOrderDishAsync(id, dishes[1].Id));
        var dto = Assert.Single((await repository.GetOrdersAsync(new CustomerOrdersPageFilter { Page = 1, Count = 10 }, customer)).Items);
        // After deleting the added position, the listing shows only the original dish.
        Assert.Equal(dishes[0].Id, Assert.Single(dto.Positions).DishId);

        var order = await repository.GetOrderAsync(id, true, false);
        await repository.UpdateOrderAsync(order!, new CustomerOrderUpdateModel { Phone = "+9", Persons = 4, Comment = "c", Date = DateTime.UtcNow });
        // Cancel and then Delivered on the same tracked order: the last call decides the saved
        // status.
        await repository.CancelOrderAsync(order!, customer);
        await repository.SetOrderDeliveredAsync(order!, customer);
        var saved = await fixture.CreateContext().Order.Include(x => x.OrderStatuses).SingleAsync(x => x.Id == id);
        Assert.Equal(("+9", 4, (byte)OrderState.Delivered), (saved.Phone, saved.Persons, saved.Status));
        // Both the cancel and delivered rows carry the customer id and are counted, so the Cancel
        // value is not below Delivered.
        Assert.Equal(2, saved.OrderStatuses.Count(x => x.CreatedBy == customer && x.Status >= (byte)OrderState.Delivered));

        Assert.False(await repository.IsExistOrderRatingAsync(id, customer));
        await repository.CreateOrderRatingAsync(id, zone.RestaurantId, new CustomerOrderRatingCreateModel { Value = 5 }, customer);
        Assert.True(await repository.IsExistOrderRatingAsync(id, customer));
        // Ratings are per customer: another customer's check for the same order is false.
        Assert.False(await repository.IsExistOrderRatingAsync(id, Guid.NewGuid()));

        // After deletion the order is neither found by id nor listed for the customer.
        Assert.True(await repository.DeleteOrderAsync(order!));
        Assert.Null(await repository.GetOrderAsync(id, false, true));
        Assert.Empty((await repository.GetOrdersAsync(new CustomerOrdersPageFilter { Page = 1, Count = 10 }, customer)).Items);
    }

    private async Task<(Zone Zone, Dish[] Dishes)> SeedAsync()
    {
        await using var context = fixture.CreateContext();
        var restaurant = await Seed.RestaurantAsync(context);
        var (_, _, dishes) = await Seed.MenuAsync(context, restaurant.Id, ("a", 100), ("b", 200));
        // Delivery time 45 is what the listing test expects, and day 1 is its only delivery day.
        var zone = new Zone
        {
            RestaurantId = restaurant.Id, DeliveryTime = 45, Days = [1], Restaurant = restaurant,
            Coordinates = new Polygon(new LinearRing([new(37, 55), new(38, 55), new(38, 56), new(37, 56), new(37, 55)]))
        };
        context.Add(zone);
        await context.SaveChangesAsync();
        return (zone, dishes);
    }
}
