using System.Linq.Expressions;
using telmeRex.Models.Restaurant.Common;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Helpers;

/// <summary>
/// Сортировка ресторанов в ответах customer-сервиса.
/// </summary>
public static class CustomerSorter
{
    /// <summary>
    /// Only TakeAway uses the preparation-time and distance ordering. Every other delivery type
    /// gets the delivery-zone ordering, and point is then ignored.
    /// </summary>
    public static IQueryable<Models.Restaurant> Sort(this IQueryable<Models.Restaurant> query,
        string orderBy,
        DeliveryType deliveryType,
        NetTopologySuite.Geometries.Point point) =>
        deliveryType == DeliveryType.TakeAway
            ? query.TakeAwaySort(orderBy, point)
            : query.JoinSort(orderBy);

    /// <summary>
    /// Delivery time and minimum order sum are each the minimum across the restaurant's zones, so
    /// the two values may come from different zones.
    /// </summary>
    private static IQueryable<Models.Restaurant> JoinSort(this IQueryable<Models.Restaurant> query,
        string orderBy)
    {
        // A null or unrecognised orderBy takes the default branch, so the query is always ordered.
        var sortedQuery = orderBy switch
        {
            // Дешевые - цена ску по возрастанию, время доставки по возрастанию, рейтинг убывающий
            "cheap" => query.OrderBy(x => x.AvgPrice)
                .ThenBy(x => x.Zones.Min(z => z.DeliveryTime))
                .ThenByDescending(x => x.AvgRating),
            // Дорогие - цена ску по убыванию, время доставки по возрастанию, рейтинг убывающий
            "expensive" => query.OrderByDescending(x => x.AvgPrice)
                .ThenBy(x => x.Zones.Min(z => z.DeliveryTime))
                .ThenByDescending(x => x.AvgRating),
            // Топовые - рейтинг убывающий, время доставки по возрастанию, цена ску по возрастанию
            "top" => query.OrderByDescending(x => x.AvgRating)
                .ThenBy(x => x.Zones.Min(z => z.DeliveryTime))
                .ThenBy(x => x.AvgPrice),
            // По умолчанию - время доставки по возрастанию, минимальная сумма заказа по возрастанию, рейтинг убывающий
            _ => query.OrderBy(x => x.Zones.Min(z => z.DeliveryTime))
                .ThenBy(x => x.Zones.Min(z => z.MinOrderSum))
                .ThenByDescending(x => x.AvgRating)
        };

        // Title is the last tie-breaker, so restaurants equal on every earlier key still come back
        // in a repeatable order.
        return sortedQuery.ThenBy(x => x.Title);
    }

    private static IQueryable<Models.Restaurant> TakeAwaySort(this IQueryable<Models.Restaurant> query,
        string orderBy,
        NetTopologySuite.Geometries.Point point)
    {
        // Here the default is nearest first, by distance from point to TakeAwayPoint, so any
        // unknown orderBy sorts by distance.
        var sortedQuery = orderBy switch
        {
            // Дешевые - цена по возрастанию, время готовки по возрастанию, рейтинг убывающий
            "cheap" => query.OrderBy(x => x.AvgPrice)
                .ThenBy(x => x.TakeAwaySettings.TakeAwayPreparationTime)
                .ThenByDescending(x => x.AvgRating),
            // Дорогие - цена по убыванию, время готовки по возрастанию, рейтинг убывающий
            "expensive" => query.OrderByDescending(x => x.AvgPrice)
                .ThenBy(x => x.TakeAwaySettings.TakeAwayPreparationTime)
                .ThenByDescending(x => x.AvgRating),
            // Топовые - рейтинг убывающий, время готовки по возрастанию и цена по возрастанию
            "top" => query.OrderByDescending(x => x.AvgRating)
                .ThenBy(x => x.TakeAwaySettings.TakeAwayPreparationTime)
                .ThenBy(x => x.AvgPrice),
            // Ближайшие - дистанция по возрастанию, время готовки по возрастанию, рейтинг убывающий
            _ => query.OrderBy(x => x.TakeAwayPoint.Distance(point))
                .ThenBy(x => x.TakeAwaySettings.TakeAwayPreparationTime)
                .ThenByDescending(x => x.AvgRating)
        };

        // Same Title tie-breaker as the delivery ordering.
        return sortedQuery.ThenBy(x => x.Title);
    }
}
