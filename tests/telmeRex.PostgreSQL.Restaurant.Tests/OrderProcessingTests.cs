/*
 * Tests the worker side of OrderRepository: status transitions written by a worker id, batch jobs
 * that skip rows locked by another transaction, zone-change and position queries, and detection of
 * stuck, unsent and committable orders. Every test builds four fresh orders through OrdersAsync
 * and then adjusts timestamps, groups or locks with direct updates before calling the repository.
 * The assertions count the status rows that carry the worker id to show which transitions were
 * written.
 */
using Microsoft.EntityFrameworkCore;
using NetTopologySuite.Geometries;
using telmeRex.Models.Order.Common;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.PostgreSQL.Restaurant.Repositories;
using telmeRex.Shared.Enums;

namespace telmeRex.PostgreSQL.Restaurant.Tests;

[Collection(DbCollection.Name)]
public class OrderProcessingTests(DbFixture fixture)
{
    /// <summary>
    /// Written as CreatedBy on status rows created by the repository; the seeded status rows have
    /// none, so counting by Worker ignores them.
    /// </summary>
    private static readonly Guid Worker = Guid.NewGuid();

    [Fact]
    public async Task WorkersCancelTransferAcceptAndAssembleOrders()
    {
        var (a, b, c, d) = await OrdersAsync(OrderState.Created, OrderState.Created, OrderState.Created, OrderState.Created);
        var group = Guid.NewGuid();
        await using var context = fixture.CreateContext();
        // c and d share a group, so the group-scoped transfer below moves them together.
        await context.Order.Where(x => x.Id == c || x.Id == d).ExecuteUpdateAsync(x => x.SetProperty(o => o.GroupId, group));
        var repository = new OrderRepository(context);

        await repository.CancelOrdersAsync([a, b], Worker);
        await repository.TransferOrderToStatusAsync(OrderState.Created, OrderState.Accepted, group, [c, d], Worker, default);
        // a was just cancelled; a transfer from Created with no group id is expected to throw
        // NullReferenceException here.
        await Assert.ThrowsAsync<NullReferenceException>(() =>
            repository.TransferOrderToStatusAsync(OrderState.Created, OrderState.Sending, null, [a], Worker, default));
        // Only c moves on to Sending, so d stays Accepted; this separates the two group members.
        await repository.TransferOrderToStatusAsync(OrderState.Accepted, OrderState.Sending, null, [c], Worker, default);
        await repository.SetOrderAcceptedAsync((await repository.GetOrderAsync(a, true, false))!, Worker);
        await repository.SetOrderAssembledAsync((await repository.GetOrderAsync(b, true, false))!, Worker);

        var orders = await repository.SelectOrdersAsync([a, b, c, d]);
        Assert.Equal([OrderState.Accepted, OrderState.Assembled, OrderState.Sending, OrderState.Accepted],
            new[] { a, b, c, d }.Select(id => (OrderState)orders.Single(o => o.Id == id).Status));
        // Worker-written rows per order: a has cancel and accepted, b has cancel and assembled, c
        // has accepted and sending, and d has accepted only. Each message must equal the status
        // description.
        Assert.Equal([2, 2, 2, 1], new[] { a, b, c, d }.Select(id => orders.Single(o => o.Id == id).OrderStatuses
            .Count(s => s.CreatedBy == Worker && s.Message == ((OrderState)s.Status).GetEnumDescription())));
        Assert.All(orders, o => Assert.NotNull(o.Zone));
        Assert.Single(orders.Single(o => o.Id == a).OrderPositions);
    }

    [Fact]
    public async Task ProcessingAndDraftClearingSkipLockedOrders()
    {
        var (accepted, lockedAccepted, draft, lockedDraft) =
            await OrdersAsync(OrderState.Accepted, OrderState.Accepted, OrderState.Draft, OrderState.Draft);
        await using var locker = fixture.CreateContext();
        await using var transaction = await locker.Database.BeginTransactionAsync();
        // Takes row locks on one accepted and one draft order, and holds them until the rollback
        // below.
        await locker.Database.ExecuteSqlAsync(
            $"SELECT id FROM \"order\" WHERE id IN ({lockedAccepted}, {lockedDraft}) FOR UPDATE");
        await using var context = fixture.CreateContext();
        // Moves the unlocked draft's UpdatedAt two hours back, past the 3600-second age limit
        // passed to ClearDraftOrdersAsync.
        await context.Order.Where(x => x.Id == draft).ExecuteUpdateAsync(x => x.SetProperty(o => o.UpdatedAt, DateTime.UtcNow.AddHours(-2)));
        var repository = new OrderRepository(context);

        // The ten-second timeouts fail the test if either batch blocks on the locked rows instead
        // of skipping them.
        var processing = await repository.SetAcceptedOrdersToProcessingAsync(Worker, 1000).WaitAsync(TimeSpan.FromSeconds(10));
        var cleared = await repository.ClearDraftOrdersAsync(1000, 3600).WaitAsync(TimeSpan.FromSeconds(10));
        // After the rollback the locks are gone. The second clearing shows the locked draft is
        // still left alone, because its UpdatedAt is recent.
        await transaction.RollbackAsync();
        await repository.ClearDraftOrdersAsync(1000, 3600);

        Assert.Contains(processing, o => o.Id == accepted);
        Assert.DoesNotContain(processing, o => o.Id == lockedAccepted);
        // At least one, not exactly one, because drafts from other tests in the shared database
        // may also be cleared.
        Assert.True(cleared >= 1);
        var orders = await fixture.CreateContext().Order.Include(x => x.OrderStatuses)
            .Where(x => x.Id == accepted || x.Id == lockedAccepted || x.Id == draft || x.Id == lockedDraft).ToListAsync();
        // Accepted moves to PaymentProcessing, the locked accepted order is unchanged, the old
        // draft is cancelled and soft-deleted, and the locked recent draft stays a live draft.
        Assert.Equal([(OrderState.PaymentProcessing, false), (OrderState.Accepted, false), (OrderState.Cancel, true), (OrderState.Draft, false)],
            new[] { accepted, lockedAccepted, draft, lockedDraft }.Select(id => orders.Single(o => o.Id == id))
                .Select(o => ((OrderState)o.Status, o.IsDeleted)));
        Assert.Contains(orders.Single(o => o.Id == accepted).OrderStatuses, s => s.Status == (byte)OrderState.PaymentProcessing && s.CreatedBy == Worker);
    }

    [Fact]
    public async Task ZoneUpdatedOrdersAndPositionsOfCreatedOrdersAreSelected()
    {
        var (created, joined, draft, old) = await OrdersAsync(OrderState.Created, OrderState.Created, OrderState.Draft, OrderState.Created);
        await using var context = fixture.CreateContext();
        var order = await context.Order.Include(x => x.Zone).SingleAsync(x => x.Id == created);
        // joined takes created's group id so both land in the same group of the result.
        await context.Order.Where(x => x.Id == joined).ExecuteUpdateAsync(x => x.SetProperty(o => o.GroupId, order.GroupId));
        var oldZone = (await context.Order.SingleAsync(x => x.Id == old)).ZoneId;
        // Pushes old's zone update two days back, before the one-day cut-off used below.
        await context.Zone.Where(x => x.Id == oldZone).ExecuteUpdateAsync(x => x.SetProperty(z => z.UpdatedAt, DateTime.UtcNow.AddDays(-2)));
        var repository = new OrderRepository(context);

        // The result is grouped by GroupId. created and joined form one group. The draft is
        // excluded by its state and old by its zone's age.
        var groups = await repository.GetUpdatedZoneOrdersAsync(DateTime.UtcNow.AddDays(-1));
        Assert.Equal(new[] { created, joined }.Order(), groups.Single(g => g.Key == order.GroupId).Select(o => o.Id).Order());
        Assert.DoesNotContain(groups.SelectMany(g => g), o => o.Id == draft || o.Id == old);

        // Finds the menu that holds created's dish through the dish-category link, so the position
        // query is scoped to that menu.
        var menu = (await context.Dish.Include(x => x.DishCategories).ThenInclude(x => x.Category)
            .SingleAsync(x => x.OrderPositions.Any(p => p.OrderId == created))).DishCategories.Single().Category.MenuId;
        var positions = await repository.SelectPositionsGroupedByCreatedOrdersAsync([menu]);
        // Keyed by order id, each value holds title and price pairs: here the seeded dish and
        // price 150.
        Assert.Equal(("Dish x", 150), Assert.Single(positions[created]));
        Assert.False(positions.ContainsKey(draft));
        // An unknown menu id yields no entry for the order.
        Assert.False((await repository.SelectPositionsGroupedByCreatedOrdersAsync([Guid.NewGuid()])).ContainsKey(created));
    }

    [Fact]
    public async Task StuckCommitAndNotSentOrdersAreSelected()
    {
        var (awaiting, sending, fresh, sent) =
            await OrdersAsync(OrderState.AwaitPaymentProcessing, OrderState.Sending, OrderState.Sending, OrderState.Sent);
        await using var context = fixture.CreateContext();
        // Backdates the status rows of awaiting and sending by an hour, past the 600-second
        // thresholds. fresh keeps a recent status row but gets an UpdatedAt a day old.
        await context.OrderStatus.Where(x => x.OrderId == awaiting || x.OrderId == sending)
            .ExecuteUpdateAsync(x => x.SetProperty(s => s.CreatedAt, DateTime.UtcNow.AddHours(-1)));
        await context.Order.Where(x => x.Id == fresh).ExecuteUpdateAsync(x => x.SetProperty(o => o.UpdatedAt, DateTime.UtcNow.AddDays(-1)));
        var repository = new OrderRepository(context);

        var notSent = (await repository.SelectNotSendOrdersAsync(1000)).Select(x => x.Id).Where(x => x == sending || x == fresh);
        // Both Sending orders come back, with fresh, whose UpdatedAt is a day old, ahead of
        // sending.
        Assert.Equal([fresh, sending], notSent);

        // Staleness is judged by status-row time: fresh is not stuck despite its old UpdatedAt.
        // awaiting moves to PaymentProcessing and sending to Sent, with new rows by Worker.
        var stuck = await repository.GetStuckOrdersAsync(600, 600, Worker, default);
        Assert.Equal([(awaiting, OrderState.PaymentProcessing), (sending, OrderState.Sent)],
            stuck.Where(x => x.Id == awaiting || x.Id == sending).OrderBy(x => x.Id == sending).Select(x => (x.Id, (OrderState)x.Status)));
        Assert.DoesNotContain(stuck, x => x.Id == fresh);
        var orders = await repository.SelectOrdersAsync([awaiting, sending, fresh]);
        Assert.Equal([OrderState.PaymentProcessing, OrderState.Sent, OrderState.Sending],
            new[] { awaiting, sending, fresh }.Select(id => (OrderState)orders.Single(o => o.Id == id).Status));
        Assert.Contains(orders.Single(o => o.Id == sending).OrderStatuses, s => s.Status == (byte)OrderState.Sent && s.CreatedBy == Worker);
        Assert.Contains(orders.Single(o => o.Id == awaiting).OrderStatuses, s => s.Message == OrderState.PaymentProcessing.GetEnumDescription());

        // After the stuck pass both sending and sent are Sent, so both are returned. The first
        // call stamps CommitAt, so the second call returns neither.
        Assert.Equal(new[] { sending, sent }.Order(), (await repository.SelectCommitOrdersIdsAsync(1000, Worker)).Intersect([sending, sent]).Order());
        Assert.Empty((await repository.SelectCommitOrdersIdsAsync(1000, Worker)).Intersect([sending, sent]));
        Assert.NotNull((await repository.SelectOrdersAsync([sent])).Single().CommitAt);
    }

    /// <summary>Four orders in the given states, each in its own new zone with one position and one status row.</summary>
    private async Task<(Guid, Guid, Guid, Guid)> OrdersAsync(params OrderState[] states)
    {
        await using var context = fixture.CreateContext();
        var restaurant = await Seed.RestaurantAsync(context);
        // One seeded dish priced 150, shared by every order's single position.
        var (_, _, dishes) = await Seed.MenuAsync(context, restaurant.Id, ("x", 150));
        // Point takes longitude then latitude. Buffering it by 0.1 degrees gives a polygon around
        // the order's own coordinates, cast from the Geometry that Buffer returns.
        var orders = states.Select(state => new Order
        {
            Restaurant = restaurant, CustomerId = Guid.NewGuid(), Status = (byte)state, Date = DateTime.UtcNow, Address = "A",
            Coordinates = new Point(37.6, 55.75),
            Zone = new Zone { Restaurant = restaurant, Days = [1], Coordinates = (Polygon)new Point(37.6, 55.75).Buffer(0.1) },
            OrderPositions = { new OrderPosition { Dish = dishes[0], Count = 1, Price = 150 } },
            OrderStatuses = { new OrderStatus { Status = (byte)state, Message = state.GetEnumDescription() } }
        }).ToArray();
        context.AddRange(orders);
        await context.SaveChangesAsync();
        // Ids are returned in the order of the states passed in, which the callers deconstruct by
        // position.
        return (orders[0].Id, orders[1].Id, orders[2].Id, orders[3].Id);
    }
}
