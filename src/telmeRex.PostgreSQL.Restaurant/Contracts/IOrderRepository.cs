/*
 * Declares the asynchronous data-access contract for orders, their positions and ratings, grouped
 * orders, and batch status changes. Many methods return an Order or OrderPosition. The update,
 * status and delete methods take an already loaded entity rather than an id. Batch methods take a
 * limit or a set of ids, often a userId, and a CancellationToken that is optional in most of them.
 */
using telmeRex.Models.Order.Common;
using telmeRex.Models.Order.Customer;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;
using NetTopologySuite.Geometries;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface IOrderRepository
{
    Task<PagedList<CustomerOrderDto>> GetOrdersAsync(CustomerOrdersPageFilter filter, Guid userId);
    Task<Order> CreateOrderAsync(CustomerOrderCreateModel model, IEnumerable<CustomerOrderPositionItem> dishItems, Guid zoneId, Guid customerId);
    /// <summary>
    /// Both flags are required here with no defaults, unlike the tracking parameters in
    /// IRestaurantRepository, which default to false.
    /// </summary>
    Task<Order> GetOrderAsync(Guid id, bool tracking, bool extendedInclude);
    Task<Order> GetGroupOrderAsync(Guid groupId);
    Task<Order> UpdateOrderAsync(Order existedOrder, CustomerOrderUpdateModel model);
    Task<Order> CancelOrderAsync(Order order, Guid userId);

    /// <summary>
    /// If groupId is omitted, null is passed; if stoppingToken is omitted, default, which equals
    /// CancellationToken.None, is passed.
    /// </summary>
    Task CancelOrdersAsync(
        IEnumerable<Guid> ordersId,
        Guid userId,
        Guid? groupId = null,
        CancellationToken stoppingToken = default);

    Task<Order> SetOrderDeliveredAsync(Order order, Guid customerId);
    Task<Order> CreateOrderFromDraftAsync(Order order);
    /// <summary>
    /// Joining takes the address, date, restaurant, zone, customer and a NetTopologySuite Point as
    /// separate arguments, alongside the join model.
    /// </summary>
    Task<Order> JoinToOrderAsync(Guid groupId, CustomerOrderJoinModel model, IEnumerable<CustomerOrderPositionItem> dishItems, string address, DateTime date, Guid restaurantId, Guid zoneId, Guid  customerId, Point point);
    Task<OrderPosition> AddPositionToOrderAsync(Guid orderId, Guid  dishId, int  price, int  count);
    Task<Order> SetOrderAssembledAsync(Order order, Guid userId);
    Task<Order> SetOrderAcceptedAsync(Order order, Guid userId, CancellationToken stoppingToken = default);

    /// <summary>
    /// Unlike CancelOrdersAsync, groupId and stoppingToken have no defaults here, so every caller
    /// supplies them along with both the source and target OrderState.
    /// </summary>
    Task TransferOrderToStatusAsync(
        OrderState from,
        OrderState to,
        Guid? groupId,
        IEnumerable<Guid> ordersIds,
        Guid userId,
        CancellationToken stoppingToken);

    Task<bool> IsExistOrderDishAsync(Guid orderId, Guid dishId);
    Task<OrderPosition> GetOrderPositionAsync(Guid id);
    Task<OrderPosition> UpdateOrderPositionAsync(OrderPosition position, OrderPositionUpdateModel model);
    Task<bool> DeleteOrderPositionAsync(OrderPosition position);
    Task<bool> IsExistOrderRatingAsync(Guid orderId, Guid userId);
    Task<Rating> CreateOrderRatingAsync(Guid orderId, Guid restaurantId, CustomerOrderRatingCreateModel model, Guid userId);
    Task<bool> DeleteOrderAsync(Order order);
    Task<List<Order>> SelectNotSendOrdersAsync(int limit, CancellationToken stoppingToken = default);
    Task<IEnumerable<Order>> SetAcceptedOrdersToProcessingAsync(Guid userId, int limit, CancellationToken stoppingToken = default);
    Task<int> ClearDraftOrdersAsync(int limit, int olderThan, CancellationToken stoppingToken = default);
    Task<List<IGrouping<Guid, Order>>> GetUpdatedZoneOrdersAsync(DateTime lastZoneUpdated, CancellationToken stoppingToken = default);

    /// <summary>
    /// The result maps each Guid key to a sequence of named (DishTitle, DishPrice) tuples, where
    /// DishPrice is an int.
    /// </summary>
    Task<Dictionary<Guid, IEnumerable<(string DishTitle, int DishPrice)>>> SelectPositionsGroupedByCreatedOrdersAsync(
        IEnumerable<Guid> menuIds,
        CancellationToken stoppingToken = default);

    /// <summary>
    /// The two timeouts are separate int values in seconds, one for each stuck phase named by its
    /// parameter.
    /// </summary>
    Task<Order[]> GetStuckOrdersAsync(
        int stuckTimeoutPaymentProcessingSeconds,
        int stuckTimeoutSendingSeconds,
        Guid userId,
        CancellationToken stoppingToken);

    Task<Guid[]> SelectCommitOrdersIdsAsync(int limit, Guid userId, CancellationToken stoppingToken = default);
    Task<Order[]> SelectOrdersAsync(Guid[] orderIds, CancellationToken stoppingToken = default);
}
