/*
 * Extension helpers that work out an order's lead time and check a group of orders against a
 * minimum total.
 */
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.Shared.Enums;

namespace telmeRex.PostgreSQL.Restaurant.Extensions;

public static class OrderExtensions
{
    public static int GetPreparationMinutes(this Order order)
    {
        // Reads navigation properties, so Restaurant with TakeAwaySettings, or Zone, must be
        // loaded.
        return order.IsTakeAway
            ? order.Restaurant.TakeAwaySettings.TakeAwayPreparationTime
            : order.Zone.DeliveryTime;
    }

    public static bool IsValidMinOrdersSum(this IEnumerable<Order> orders, int minOrdersSum)
    {
        // Deleted positions are left out. For example, 100×2 plus a deleted 50×1 gives 200, which
        // passes a minimum of 150. An empty sequence sums to 0.
        return minOrdersSum <= orders
            .Sum(x => x.OrderPositions
                .Where(p => !p.IsDeleted)
                .Sum(p => p.Price * p.Count));
    }
}
