/*
 * Stores and queries restaurant orders, their positions, status history and ratings through one EF
 * Core context. A status change always sets the order's Status byte, stamps UpdatedAt and appends
 * an OrderStatus history row made by one of the two CreateStatus overloads, so the current status
 * and its history move together. Single-order changes rely on the passed entity being tracked by
 * this same context, so SaveChangesAsync picks up the edits. Bulk changes use ExecuteUpdateAsync,
 * which writes straight to the database without tracking, and then add history rows separately.
 * Deletes are soft, through IsDeleted, and many reads filter deleted rows out. Some batch
 * selections call PostgreSQL functions through FromSqlInterpolated, or tag queries "SkipLocked"
 * when the provider is Npgsql.
 */
using System.Linq.Expressions;
using telmeRex.Models.Common;
using telmeRex.Models.Order.Common;
using telmeRex.Models.Order.Customer;
using telmeRex.Models.Restaurant.Common;
using telmeRex.PostgreSQL.Restaurant.Context;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.Shared.Enums;
using NetTopologySuite.Geometries;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;

namespace telmeRex.PostgreSQL.Restaurant.Repositories
{
    /// <summary>
    /// Implements IOrderRepository over a single TelmeRexContext. Every method shares that
    /// context's change tracker, so an entity loaded with tracking by one call can be changed and
    /// saved by a later call on the same instance.
    /// </summary>
    public class OrderRepository : IOrderRepository
    {
        /// <summary>
        /// Holds tracked entities and pending inserts until some method calls SaveChangesAsync.
        /// </summary>
        private readonly TelmeRexContext _context;

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="context"></param>
        public OrderRepository(TelmeRexContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Get attached orders to customer
        /// </summary>
        /// <param name="filter">Filter</param>
        /// <param name="userId">User identifier</param>
        /// <returns>Orders page</returns>
        public async Task<PagedList<CustomerOrderDto>> GetOrdersAsync(CustomerOrdersPageFilter filter, Guid userId)
        {
            // The point is built only when both coordinates are present, and Point takes X then Y,
            // so longitude goes first. For example, Lng 37.6 and Lat 55.7 give Point(37.6, 55.7).
            // If either value is missing the point is null and the spatial filter below is
            // switched off.
            var point = filter.Lng.HasValue && filter.Lat.HasValue ? new Point(filter.Lng.Value, filter.Lat.Value) : null;

            // Selects the customer's non-deleted orders, narrowed to those whose Coordinates
            // geometry intersects the point when one is given. Positions with their dishes, the
            // zone and the restaurant are included before MapOrdersToCustomerOrderDto projects
            // each order into a CustomerOrderDto.
            var query = _context.Order
                .Include(x => x.OrderPositions)
                    .ThenInclude(od => od.Dish)
                .Include(x => x.OrderPositions)
                .Include(x => x.Zone)
                .Include(x => x.Restaurant)
                .Where(x => x.CustomerId == userId && !x.IsDeleted &&
                    (point == null || x.Coordinates.Intersects(point)))
                .MapOrdersToCustomerOrderDto();
            // The address filter runs on the projected DTO. It compares lowercased forms, so the
            // match ignores case, and a null or empty filter address skips it.
            if (!string.IsNullOrEmpty(filter.Address))
                query = query.Where(x => string.Equals(x.Address.ToLower(), filter.Address.ToLower()));

            // Hands the still-unexecuted query with the page number and page size to
            // PagedList.CreateAsync, which produces the returned page.
            return await PagedList<CustomerOrderDto>.CreateAsync(
                query,
                filter.Page,
                filter.Count);
        }

        /// <inheritdoc/>
        public async Task<Order> CreateOrderAsync(CustomerOrderCreateModel model, IEnumerable<CustomerOrderPositionItem> dishItems,
            Guid zoneId, Guid customerId)
        {
            // New orders start as Draft. The same status object supplies the order's current
            // Status byte and becomes its first history entry.
            var status = CreateStatus(OrderState.Draft, customerId);

            // Coordinates are built from the model with longitude as X. Positions copy dish, count
            // and price from the prepared items into a set. IsTakeAway is true only for
            // DeliveryType.TakeAway. GroupId is not set here.
            var order = new Order()
            {
                RestaurantId = model.RestaurantId,
                ZoneId = zoneId,
                CustomerId = customerId,
                Status = status.Status,
                Address = model.Address,
                Date = model.Date,
                Comment = model.Comment,
                Coordinates = new Point(model.Coordinates.Lng, model.Coordinates.Lat),
                Phone = model.Phone,
                OrderPositions = dishItems.Select(x => new OrderPosition
                {
                    DishId = x.DishId,
                    Count = x.Count,
                    Price = x.Price,
                }).ToHashSet(),
                Persons = model.Persons,
                AddressDetails = model.AddressDetails,
                IsTakeAway = model.DeliveryType == DeliveryType.TakeAway,
            };
            // The status is added through the order's collection and has no OrderId of its own. EF
            // sets that key from the relationship when the order is inserted.
            order.OrderStatuses.Add(status);

            // Adding the order marks the whole graph of order, positions and status for insert,
            // and one SaveChangesAsync writes all of it.
            _context.Add(order);
            await _context.SaveChangesAsync();

            return order;
        }

        /// <summary>
        /// Get order by identifier
        /// </summary>
        /// <param name="id">Order id</param>
        /// <param name="tracking">With tracking</param>
        /// <param name="extendedInclude">With or without order positions</param>
        /// <returns>Order if exists</returns>
        public async Task<Order?> GetOrderAsync(Guid id, bool tracking, bool extendedInclude)
        {
            // AsTracking is applied only on request. Without it the query follows the context's
            // default tracking behaviour, so a caller that means to change and save the order
            // should pass tracking true.
            var query = _context.Order.AsQueryable();

            if (tracking)
            {
                query = query.AsTracking();
            }

            // Positions and their dishes are loaded only when extendedInclude is set.
            if (extendedInclude)
            {
                query = query
                    .Include(x => x.OrderPositions)
                    .ThenInclude(od => od.Dish)
                    .Include(x => x.OrderPositions);
            }

            // Zone and restaurant are always included, and the restaurant's schedules are narrowed
            // to non-deleted ones by a filtered include. The result is null when the id is unknown
            // or the order is soft-deleted.
            return await query
                .Include(x => x.Zone)
                .Include(x => x.Restaurant)
                    .ThenInclude(r => r.RestaurantSchedules
                        .Where(sc => !sc.IsDeleted))
                .FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted);
        }

        /// <inheritdoc/>
        public Task<Order?> GetGroupOrderAsync(Guid groupId)
        {
            // Finds a non-deleted order in the group whose status is Created. No ordering is
            // applied, so with several matches the database picks which one comes first.
            return _context.Order
                .Include(x => x.Restaurant)
                .Include(x => x.Zone)
                .FirstOrDefaultAsync(x => x.GroupId == groupId && x.Status == (byte)OrderState.Created && !x.IsDeleted);
        }

        /// <summary>
        /// Update order
        /// </summary>
        /// <param name="existedOrder">Existed order</param>
        /// <param name="model">Update order model</param>
        /// <returns>Updated order</returns>
        public async Task<Order> UpdateOrderAsync(Order existedOrder, CustomerOrderUpdateModel model)
        {
            // Only phone, date, persons and comment change. Address, coordinates and positions
            // keep their values. These edits are written only if existedOrder is tracked by this
            // context.
            existedOrder.Phone = model.Phone;
            existedOrder.Date = model.Date;
            existedOrder.Persons = model.Persons;
            existedOrder.Comment = model.Comment;
            existedOrder.UpdatedAt = DateTime.UtcNow;

            await _context.SaveChangesAsync();

            return existedOrder;
        }

        /// <inheritdoc />
        public async Task<Order> CancelOrderAsync(Order order, Guid userId)
        {
            // Routes through the shared status transition, recording userId as the author of the
            // Cancel entry.
            return await UpdateOrderStatusAsync(order, OrderState.Cancel, userId);
        }

        /// <inheritdoc />
        public async Task CancelOrdersAsync(IEnumerable<Guid> ordersId, Guid userId, Guid? groupId = null,
            CancellationToken stoppingToken = default)
        {
            // The transaction makes the bulk update and the history insert succeed or fail
            // together. ExecuteUpdateAsync runs at once inside it, not at SaveChangesAsync.
            await using var transaction = await _context.Database.BeginTransactionAsync(stoppingToken);
            try
            {
                // One UPDATE sets Cancel and a fresh UpdatedAt on every order whose id is listed,
                // whatever its current status.
                await _context.Order
                    .Where(x => ordersId.Contains(x.Id))
                    .ExecuteUpdateAsync(x => x
                        .SetProperty(o => o.Status, (byte)OrderState.Cancel)
                        .SetProperty(o => o.UpdatedAt, DateTime.UtcNow),
                        stoppingToken);

                // Adds one history row per element of ordersId. It uses the overload that sets
                // OrderId directly, because the orders themselves are not loaded.
                await _context.OrderStatus.AddRangeAsync(
                    ordersId.Select(x => CreateStatus(x, OrderState.Cancel, userId)),
                    stoppingToken);
                await _context.SaveChangesAsync(stoppingToken);

                await transaction.CommitAsync(stoppingToken);
            }
            catch (Exception)
            {
                // Rolling back undoes both the bulk update and the inserted history rows. The bare
                // throw passes the original exception to the caller.
                await transaction.RollbackAsync(stoppingToken);
                throw;
            }
        }

        /// <inheritdoc />
        public async Task<Order> SetOrderDeliveredAsync(Order order, Guid customerId)
        {
            // Marks the order Delivered, with the customer as author of the history entry.
            return await UpdateOrderStatusAsync(order, OrderState.Delivered, customerId);
        }

        /// <inheritdoc />
        public async Task<Order> CreateOrderFromDraftAsync(Order order)
        {
            // Promotes a draft to Created and records the order's own customer as the author.
            return await UpdateOrderStatusAsync(order, OrderState.Created, order.CustomerId);
        }

        /// <summary>
        /// Join to order
        /// </summary>
        /// <param name="groupId">Group id</param>
        /// <param name="model">Request model</param>
        /// <param name="dishItems">Dish items</param>
        /// <param name="address">Address</param>
        /// <param name="date">Date</param>
        /// <param name="restaurantId">Restaurant id</param>
        /// <param name="zoneId">Zone id</param>
        /// <param name="customerId">User id</param>
        /// <param name="point">Point</param>
        /// <returns>Creted order</returns>
        public async Task<Order> JoinToOrderAsync(Guid groupId, CustomerOrderJoinModel model,
            IEnumerable<CustomerOrderPositionItem> dishItems, string address, DateTime date,
            Guid restaurantId, Guid zoneId, Guid customerId, Point point)
        {
            // Joined orders skip Draft and start directly in Created. They carry the group id,
            // which is what GetGroupOrderAsync matches on.
            var status = CreateStatus(OrderState.Created, customerId);

            // Address, date, restaurant, zone and point come from the caller rather than the join
            // model. AddressDetails and IsTakeAway are not set here.
            var order = new Order()
            {
                GroupId = groupId,
                RestaurantId = restaurantId,
                ZoneId = zoneId,
                CustomerId = customerId,
                Status = status.Status,
                Address = address,
                Date = date,
                Comment = model.Comment,
                Coordinates = point,
                Phone = model.Phone,
                OrderPositions = dishItems.Select(x => new OrderPosition
                {
                    DishId = x.DishId,
                    Count = x.Count,
                    Price = x.Price,
                }).ToHashSet(),
                Persons = model.Persons,
            };
            order.OrderStatuses.Add(status);

            _context.Add(order);
            await _context.SaveChangesAsync();

            return order;
        }

        /// <summary>
        /// Add position to order
        /// </summary>
        /// <param name="orderId">Order id</param>
        /// <param name="dishId">Dish id</param>
        /// <param name="price">Price</param>
        /// <param name="count">Count</param>
        /// <returns>Created position</returns>
        public async Task<OrderPosition> AddPositionToOrderAsync(Guid orderId, Guid dishId, int price, int count)
        {
            // The position is linked only by OrderId, so the order itself does not need to be
            // loaded. It is inserted on its own with its own save.
            var orderPosition = new OrderPosition()
            {
                DishId = dishId,
                OrderId = orderId,
                Count = count,
                Price = price
            };

            _context.Add(orderPosition);
            await _context.SaveChangesAsync();

            return orderPosition;
        }

        /// <summary>
        /// Is exist dish in order
        /// </summary>
        /// <param name="orderId">Order id</param>
        /// <param name="dishId">Dish id</param>
        /// <returns>Is exist</returns>
        public async Task<bool> IsExistOrderDishAsync(Guid orderId, Guid dishId)
        {
            // Only non-deleted positions count, so a dish whose position was soft-deleted reports
            // false and can be added again.
            return await _context.OrderPosition
                .AnyAsync(x => x.OrderId == orderId && x.DishId == dishId && !x.IsDeleted);
        }

        /// <inheritdoc />
        public async Task<Order> SetOrderAssembledAsync(Order order, Guid userId)
        {
            // Marks the order Assembled through the shared transition.
            return await UpdateOrderStatusAsync(order, OrderState.Assembled, userId);
        }

        /// <summary>
        /// Set order accepted
        /// </summary>
        /// <param name="order">Order</param>
        /// <param name="userId">User id</param>
        /// <param name="stoppingToken">Cancellation token</param>
        /// <returns>Updated order</returns>
        public async Task<Order> SetOrderAcceptedAsync(Order order, Guid userId, CancellationToken stoppingToken = default)
        {
            // Marks the order Accepted and passes the token through to the save.
            return await UpdateOrderStatusAsync(order, OrderState.Accepted, userId, stoppingToken);
        }

        /// <inheritdoc />
        public async Task TransferOrderToStatusAsync(OrderState from, OrderState to, Guid? groupId,
            IEnumerable<Guid> ordersIds, Guid userId, CancellationToken stoppingToken)
        {
            // With groupId null the order is matched by ordersIds.Single(), so ordersIds needs
            // exactly one element in that case. Otherwise every order in the group is a candidate.
            // Only rows whose current status equals from are moved, so orders already in another
            // state are left as they are.
            var ordersCount = await _context.Order
                .Where(t => groupId == null ? t.Id == ordersIds.Single() : t.GroupId == groupId)
                .Where(t => t.Status == (byte)from)
                .ExecuteUpdateAsync(x => x
                        .SetProperty(o => o.Status, (byte)to)
                        .SetProperty(o => o.UpdatedAt, DateTime.UtcNow),
                    stoppingToken);

            // A count of zero means no order was in the from state. The method throws before
            // writing any history.
            if (ordersCount == 0)
            {
                throw new NullReferenceException();
            }

            // History rows are built from ordersIds, not from the rows the update touched, so the
            // caller's list decides which orders get an entry.
            await _context.OrderStatus.AddRangeAsync(
                ordersIds.Select(x => CreateStatus(x, to, userId)),
                stoppingToken);
            await _context.SaveChangesAsync(stoppingToken);
        }

        /// <summary>
        /// Get order position
        /// </summary>
        /// <param name="id">Order position id</param>
        /// <returns>Found order eosition</returns>
        public async Task<OrderPosition?> GetOrderPositionAsync(Guid id)
        {
            // Loaded with tracking so that UpdateOrderPositionAsync and DeleteOrderPositionAsync
            // can save changes to the returned entity. Its order and dish are included.
            return await _context.OrderPosition
                .AsTracking()
                .Include(x => x.Order)
                .Include(x => x.Dish)
                .FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted);
        }

        /// <summary>
        /// Update order position
        /// </summary>
        /// <param name="position">Order position</param>
        /// <param name="model">Request model</param>
        /// <returns>Updated order position</returns>
        public async Task<OrderPosition> UpdateOrderPositionAsync(OrderPosition position, OrderPositionUpdateModel model)
        {
            // Only the count changes. The stored price stays as it was when the position was
            // created.
            position.Count = model.Count;
            position.UpdatedAt = DateTime.UtcNow;

            await _context.SaveChangesAsync();

            return position;
        }

        /// <summary>
        /// Delete order position
        /// </summary>
        /// <param name="position">Order position</param>
        /// <returns>Is success</returns>
        public async Task<bool> DeleteOrderPositionAsync(OrderPosition position)
        {
            // Soft delete. The result is true when the save wrote at least one row.
            position.IsDeleted = true;
            position.UpdatedAt = DateTime.UtcNow;

            return await _context.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Is exist order rating from user
        /// </summary>
        /// <param name="orderId">Order id</param>
        /// <param name="userId">User id</param>
        /// <returns>Is exist</returns>
        public async Task<bool> IsExistOrderRatingAsync(Guid orderId, Guid userId)
        {
            // Checks for a rating from this user on this order, so a caller can refuse a second
            // one before calling CreateOrderRatingAsync.
            return await _context.Rating.AnyAsync(x => x.OrderId == orderId && x.UserId == userId);
        }

        /// <summary>
        /// Create order rating
        /// </summary>
        /// <param name="orderId">Order id</param>
        /// <param name="restaurantId">Restaurant id</param>
        /// <param name="model">Request model</param>
        /// <param name="userId">User id</param>
        /// <returns>Created rating</returns>
        public async Task<Rating> CreateOrderRatingAsync(Guid orderId, Guid restaurantId,
            CustomerOrderRatingCreateModel model, Guid userId)
        {
            // Stores the order and its restaurant on the rating, together with the user and the
            // submitted value.
            var rating = new Rating()
            {
                OrderId = orderId,
                RestaurantId = restaurantId,
                UserId = userId,
                Value = model.Value,
            };
            _context.Rating.Add(rating);
            await _context.SaveChangesAsync();

            return rating;
        }

        /// <summary>
        /// Delete order
        /// </summary>
        /// <param name="order">Order</param>
        /// <returns>Is success</returns>
        public async Task<bool> DeleteOrderAsync(Order order)
        {
            // Soft delete of the order. Its positions and history are not touched, and the result
            // is true when at least one row was written.
            order.IsDeleted = true;
            order.UpdatedAt = DateTime.UtcNow;

            return await _context.SaveChangesAsync() > 0;
        }

        /// <inheritdoc />
        public async Task<IEnumerable<Order>> SetAcceptedOrdersToProcessingAsync(Guid userId, int limit,
            CancellationToken stoppingToken = default)
        {
            // Moves up to limit Accepted orders to PaymentProcessing, oldest UpdatedAt first, and
            // returns the orders that were moved.
            return await GetProcessingOrdersAsync(OrderState.Accepted, OrderState.PaymentProcessing, limit, userId, stoppingToken);
        }

        /// <summary>
        /// Select positions from created orders grouped by orders id
        /// </summary>
        /// <param name="menuIds">Menu id</param>
        /// <param name="stoppingToken">Cancellation token</param>
        /// <returns>Positions grouped by orders id</returns>
        public Task<Dictionary<Guid, IEnumerable<(string DishTitle, int DishPrice)>>> SelectPositionsGroupedByCreatedOrdersAsync(
            IEnumerable<Guid> menuIds, CancellationToken stoppingToken = default)
        {
            // Selects non-deleted positions of Created orders whose dish categories all belong to
            // the given menus. All is true for an empty set, so a dish with no categories also
            // qualifies. Positions are grouped into a dictionary keyed by order id, and the price
            // is the position's own price rather than the dish's.
            return _context.OrderPosition
                .Include(op => op.Dish)
                .Where(op => !op.IsDeleted && op.Order.Status == (byte)OrderState.Created &&
                             op.Dish.DishCategories.All(dc => menuIds.Contains(dc.Category.MenuId)))
                .Select(op => new
                {
                    op.OrderId,
                    DishTitle = op.Dish.Title,
                    DishPrice = op.Price,
                })
                .GroupBy(x => x.OrderId)
                .ToDictionaryAsync(g => g.Key,
                    g => g.Select(x => (x.DishTitle, x.DishPrice)), stoppingToken);
        }

        /// <summary>
        /// Select orders for commit
        /// </summary>
        /// <param name="limit">Limit</param>
        /// <param name="userId">User id</param>
        /// <param name="stoppingToken">Cancellation token</param>
        /// <returns>Orders</returns>
        public Task<Guid[]> SelectCommitOrdersIdsAsync(int limit, Guid userId,
            CancellationToken stoppingToken = default)
        {
            // The source status is passed to the database function as its description text, while
            // both payment types are passed as short numeric codes.
            const OrderState sourceOrderStatus = OrderState.Sent;
            const short sourcePaymentType = (short)PaymentType.Offline;
            const short targetPaymentType = (short)PaymentType.CloudPayments;

            // FromSqlInterpolated sends each interpolated value as a database parameter rather
            // than pasting it into the SQL text. The rows returned by get_commit_orders are
            // materialised as orders, and only their ids are kept.
            return _context.Order.FromSqlInterpolated(
                    $@"    select *
    from get_commit_orders(
        {limit},
        {userId},
        {sourceOrderStatus.GetEnumDescription()},
        {sourcePaymentType},
        {targetPaymentType})")
                .Select(o => o.Id)
                .ToArrayAsync(stoppingToken);
        }

        /// <summary>
        /// Select orders with navigation properties
        /// </summary>
        /// <param name="orderIds">Order ids</param>
        /// <param name="stoppingToken">Cancellation token</param>
        /// <returns></returns>
        public Task<Order[]> SelectOrdersAsync(Guid[] orderIds,
            CancellationToken stoppingToken = default)
        {
            // Loads the listed orders with their history, positions and zone. Ids with no matching
            // row simply produce no element, and the array is not ordered to match orderIds.
            return _context.Order
                .Where(x => orderIds.Contains(x.Id))
                .Include(o => o.OrderStatuses)
                .Include(o => o.OrderPositions)
                .Include(o => o.Zone)
                .ToArrayAsync(stoppingToken);
        }

        /// <summary>
        /// Clear draft orders
        /// </summary>
        /// <param name="limit">Limit</param>
        /// <param name="olderThan">Orders older than</param>
        /// <param name="stoppingToken">Cancellation token</param>
        /// <returns>Count of cleared orders</returns>
        public async Task<int> ClearDraftOrdersAsync(int limit, int olderThan, CancellationToken stoppingToken = default)
        {
            // Picks Draft orders whose UpdatedAt is older than olderThan seconds, oldest first, up
            // to limit. For example, olderThan 3600 sets the cutoff one hour before the current
            // UTC time.
            var orders = _context.Order
                .AsTracking()
                .OrderBy(x => x.UpdatedAt)
                .Where(x => x.Status == (byte)OrderState.Draft && x.UpdatedAt < DateTime.UtcNow.AddSeconds(-olderThan))
                .Take(limit);

            // Under Npgsql the query gets the tag SkipLocked. A tag is emitted as an SQL comment,
            // so any effect comes from whatever reads that comment.
            if (_context.Database.IsNpgsql())
                orders = orders.TagWith("SkipLocked");

            // One UPDATE soft-deletes the selected drafts and sets them to Cancel. No history rows
            // are written, and the affected row count is returned.
            return await orders.ExecuteUpdateAsync(x => x
                    .SetProperty(o => o.IsDeleted, true)
                    .SetProperty(o => o.Status, (byte)OrderState.Cancel)
                    .SetProperty(o => o.UpdatedAt, DateTime.UtcNow),
                stoppingToken);
        }

        /// <summary>
        /// Select updated zone orders
        /// </summary>
        /// <param name="lastZoneUpdated">Last zone updated</param>
        /// <param name="stoppingToken">Cancellation token</param>
        /// <returns>Orders grouped by group id</returns>
        public Task<List<IGrouping<Guid, Order>>> GetUpdatedZoneOrdersAsync(DateTime lastZoneUpdated,
            CancellationToken stoppingToken = default)
        {
            // Returns tracked Created, non-deleted orders whose zone changed at or after
            // lastZoneUpdated, with only their non-deleted positions included. They are grouped by
            // GroupId so callers can process each group together and save changes.
            return _context.Order
                .Include(x => x.Zone)
                .Include(x => x.OrderPositions.Where(o => !o.IsDeleted))
                .AsTracking()
                .Where(x =>
                    (OrderState)x.Status == OrderState.Created &&
                    !x.IsDeleted &&
                    x.Zone.UpdatedAt >= lastZoneUpdated)
                .GroupBy(x => x.GroupId)
                .ToListAsync(stoppingToken);
        }

        /// <summary>
        /// Get stuck orders
        /// </summary>
        /// <param name="stuckTimeoutPaymentProcessingSeconds">Stuck timeout in awaiting payment</param>
        /// <param name="stuckTimeoutSendingSeconds">Stuck timeout in sending</param>
        /// <param name="userId">User id</param>
        /// <param name="stoppingToken">Cancellation token</param>
        /// <returns>Orders</returns>
        public Task<Order[]> GetStuckOrdersAsync(int stuckTimeoutPaymentProcessingSeconds, int stuckTimeoutSendingSeconds,
            Guid userId, CancellationToken stoppingToken)
        {
            // The stuck states are passed both as description text and as short codes, and the
            // target states only as short codes, in the parameter order get_stuck_orders takes.
            const OrderState stuckPaymentProcessingStatus = OrderState.AwaitPaymentProcessing;
            const OrderState stuckSendingStatus = OrderState.Sending;
            const OrderState newPaymentProcessingStatus = OrderState.PaymentProcessing;
            const OrderState newSentStatus = OrderState.Sent;

            // Each value is sent as a parameter, and the function's result rows are materialised
            // as Order entities.
            return _context.Order.FromSqlInterpolated(
                    $@"        select *
        from get_stuck_orders(
            {stuckTimeoutPaymentProcessingSeconds},
            {stuckTimeoutSendingSeconds},
            {userId},
            {stuckPaymentProcessingStatus.GetEnumDescription()},
            {stuckSendingStatus.GetEnumDescription()},
            {(short)newPaymentProcessingStatus},
            {(short)newSentStatus},
            {(short)stuckPaymentProcessingStatus},
            {(short)stuckSendingStatus})")
                .ToArrayAsync(stoppingToken);
        }

        /// <summary>
        /// Get processing orders and change their state to the new state
        /// </summary>
        /// <param name="state">Order state</param>
        /// <param name="newState">New order state</param>
        /// <param name="limit">Limit</param>
        /// <param name="userId">User id</param>
        /// <param name="stoppingToken">Cancellation token</param>
        /// <returns>Updated orders</returns>
        private async Task<IEnumerable<Order>> GetProcessingOrdersAsync(OrderState state, OrderState newState,
            int limit, Guid userId, CancellationToken stoppingToken)
        {
            // Takes up to limit orders in the given state, oldest UpdatedAt first, with tracking
            // so that the loop's edits are saved.
            var orders = _context.Order
                .AsTracking()
                .OrderBy(x => x.UpdatedAt)
                .Where(x => x.Status == (byte)state)
                .Take(limit);

            // Same Npgsql-only SkipLocked tag as in ClearDraftOrdersAsync.
            if (_context.Database.IsNpgsql())
                orders = orders.TagWith("SkipLocked");

            // Materialises the batch before changing it. An empty batch leads to a save with
            // nothing to write and an empty result.
            var result = await orders.ToArrayAsync(stoppingToken);

            foreach (var order in result)
            {
                // Each order gets its own status object with OrderId set explicitly. The order's
                // Status byte is copied from that object so the two agree.
                var status = CreateStatus(newState, userId);
                status.OrderId = order.Id;
                order.Status = status.Status;
                order.UpdatedAt = DateTime.UtcNow;
                order.OrderStatuses.Add(status);
            }

            // A single save writes every status change and history row in the batch.
            await _context.SaveChangesAsync(stoppingToken);

            return result;
        }

        /// <inheritdoc />
        public Task<List<Order>> SelectNotSendOrdersAsync(int limit, CancellationToken stoppingToken = default)
        {
            // Returns up to limit orders still in Sending, oldest UpdatedAt first, with their
            // status history. No tracking is requested here.
            return _context.Order
                .Where(x => x.Status == (byte)OrderState.Sending)
                .Include(x => x.OrderStatuses)
                .OrderBy(x => x.UpdatedAt)
                .Take(limit)
                .ToListAsync(stoppingToken);
        }

        /// <summary>
        /// Update order status
        /// </summary>
        /// <param name="order">Order</param>
        /// <param name="state">Order state</param>
        /// <param name="userId">User id</param>
        /// <param name="stoppingToken">Cancellation token</param>
        /// <returns>Updated order</returns>
        private async Task<Order> UpdateOrderStatusAsync(Order order, OrderState state, Guid userId,
            CancellationToken stoppingToken = default)
        {
            // The shared single-order transition. The status byte, timestamp and new history entry
            // reach the database only if the order is tracked by this context.
            var status = CreateStatus(state, userId);
            order.Status = status.Status;
            order.UpdatedAt = DateTime.UtcNow;
            order.OrderStatuses.Add(status);

            await _context.SaveChangesAsync(stoppingToken);

            return order;
        }

        /// <summary>
        /// Create status
        /// </summary>
        /// <param name="state">Order state</param>
        /// <param name="userId">User id</param>
        /// <returns>Status</returns>
        private static OrderStatus CreateStatus(OrderState state, Guid userId)
        {
            // Builds a history row without OrderId, for adding through an order's OrderStatuses
            // collection. Message holds the state's enum description text.
            return new OrderStatus
            {
                Status = (byte)state,
                Message = state.GetEnumDescription(),
                CreatedBy = userId,
            };
        }

        /// <summary>
        /// Create order status
        /// </summary>
        /// <param name="orderId">Order id</param>
        /// <param name="state">Order state</param>
        /// <param name="userId">User id</param>
        /// <returns>Status</returns>
        private static OrderStatus CreateStatus(Guid orderId, OrderState state, Guid userId)
        {
            // Builds a history row with an explicit OrderId, for the bulk paths where the order
            // entity is not loaded.
            return new OrderStatus
            {
                OrderId = orderId,
                Status = (byte)state,
                Message = state.GetEnumDescription(),
                CreatedBy = userId,
            };
        }
    }
}
