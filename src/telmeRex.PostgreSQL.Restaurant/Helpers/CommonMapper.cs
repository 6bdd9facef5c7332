/*
 * Turns restaurant and zone query sources into DTO projections; each method only appends a Select
 * to the query, so nothing runs until the caller enumerates the result.
 */
using telmeRex.Models.Common;
using telmeRex.Models.Restaurant.Common;
using telmeRex.Models.Zone.Common;
using telmeRex.PostgreSQL.Restaurant.Models;
using NetTopologySuite.Geometries;
using Brand = telmeRex.PostgreSQL.Restaurant.Models.Brand;
using Zone = telmeRex.PostgreSQL.Restaurant.Models.Zone;

namespace telmeRex.PostgreSQL.Restaurant.Helpers;

public static class CommonMapper
{
    /// <summary>
    /// Copies just five scalar fields, so nothing else on the restaurant reaches the DTO.
    /// </summary>
    public static IQueryable<CommonRestaurantDto> MapRestaurantToDto(this IQueryable<Models.Restaurant> restaurants)
        => restaurants.Select(x => new CommonRestaurantDto
        {
            Id = x.Id,
            Title = x.Title,
            Address = x.Address,
            IsActive = x.IsActive,
            TimeZone = x.TimeZone
        });

    public static IQueryable<ZoneDto> MapZoneToDto(this IQueryable<Zone> zones)
        => zones.Select(zone => new ZoneDto
        {
            Id = zone.Id,
            RestaurantId = zone.RestaurantId,
            Coordinates = ConvertCoordinates(zone.Coordinates.Coordinates),
            DeliveryTime = zone.DeliveryTime,
            MinOrderSum = zone.MinOrderSum,
            Price = zone.Price,
            Center = zone.Center.HasValue
                ? new Center
                {
                    Lat = (float)zone.Center.Value.Y,
                    Lng = (float)zone.Center.Value.X,
                    Radius = (float)zone.Center.Value.Radius
                }
                : null,
            TimeFrom = zone.TimeFrom,
            TimeTo = zone.TimeTo,
            Days = zone.Days
        });

    /// <summary>
    /// Each ZonePoint takes X then Y in the geometry's own point order; the Select is lazy, so
    /// points are built only when the sequence is enumerated.
    /// </summary>
    private static IEnumerable<ZonePoint> ConvertCoordinates(IEnumerable<Coordinate> coordinates)
        => coordinates.Select(x => new ZonePoint(x.X, x.Y));
}
