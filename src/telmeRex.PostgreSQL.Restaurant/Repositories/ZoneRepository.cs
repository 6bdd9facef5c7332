/*
 * Zone data access over TelmeRexContext. Reads skip rows whose IsDeleted is set, and deleting is a
 * soft delete that sets the flag and stamps UpdatedAt. DeleteZoneAsync and CreateZoneAsync save at
 * once. AddZones and MarkDeleteZonesAsync only change in-memory state and leave the write to a
 * later SaveChanges on the context.
 */
using telmeRex.Models.Common;
using telmeRex.Models.Zone.Common;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Context;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using telmeRex.PostgreSQL.Restaurant.Models;
using NetTopologySuite.Geometries;
using telmeRex.PostgreSQL.Restaurant.Helpers;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

public class ZoneRepository : IZoneRepository
{
    private readonly TelmeRexContext _context;

    public ZoneRepository(TelmeRexContext context)
    {
        _context = context;
    }

    public async Task<Zone> GetZoneAsync(Guid id, bool tracking)
    {
        var query = _context.Zone.AsSingleQuery();
        // Pass true when the zone will be changed afterwards, as DeleteZoneAsync needs: an
        // untracked zone gives DeleteZoneAsync nothing to write, so it returns false.
        if (tracking)
        {
            query = query.AsTracking();
        }

        // Null when the id is missing or the zone is already soft-deleted.
        return await query.FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted);
    }

    public async Task<bool> DeleteZoneAsync(Zone zone)
    {
        zone.IsDeleted = true;
        zone.UpdatedAt = DateTime.UtcNow;
        var result = await _context.SaveChangesAsync();
        // True if SaveChangesAsync wrote at least one entry. Any other pending changes in the
        // context are saved and counted too.
        return result > 0;
    }

    /// <summary>
    /// Only the restaurant's non-deleted zones, projected to ZoneDto by MapZoneToDto before the
    /// query runs.
    /// </summary>
    public async Task<ZoneDto[]> GetZonesAsync(Guid restaurantId)
    {
        return await _context.Zone
        .Where(x => x.RestaurantId == restaurantId && !x.IsDeleted)
        .MapZoneToDto()
        .ToArrayAsync();
    }

    public Task<Zone[]> SelectZonesAsync(IReadOnlyCollection<Guid> restaurantIds, bool tracking = false,
        CancellationToken cancellationToken = default)
    {
        var query = _context.Zone.AsQueryable();
        if (tracking)
        {
            query = query.AsTracking();
        }

        // An empty restaurantIds collection matches no rows and yields an empty array.
        return query.Where(r => restaurantIds.Contains(r.RestaurantId) && !r.IsDeleted).ToArrayAsync(cancellationToken);
    }

    public async Task<Zone> CreateZoneAsync(ZoneCreateModel model)
    {
        var zone = new Zone()
        {
            RestaurantId = model.RestaurantId,
            DeliveryTime = model.DeliveryTime,
            MinOrderSum = model.MinOrderSum,
            Price = model.Price,
            TimeFrom = model.TimeFrom,
            TimeTo = model.TimeTo,
            Days = model.Days
        };
        var geometryFactory = new GeometryFactory();
        // An empty Coordinates array selects circle mode, which builds the area from Center.
        // Coordinates must not be null, since Length is read first.
        if (model.Coordinates.Length == 0)
        {
            // NpgsqlCircle takes x, y, radius, so longitude comes first, matching the Coordinate(X
            // = Lng, Y = Lat) order used below.
            zone.Center = new NpgsqlTypes.NpgsqlCircle(model.Center.Lng, model.Center.Lat,
                model.Center.Radius);

            // Buffer turns the point into a polygon that approximates a circle. The radius is
            // taken in the same units as Lng and Lat.
            var polygon =
                geometryFactory.CreatePoint(
                    new Coordinate(model.Center.Lng, model.Center.Lat)).Buffer(model.Center.Radius);

            // Buffer returns a Geometry; copying its ring points into a new polygon gives the
            // Polygon type that Zone.Coordinates requires.
            var polygonCoordinates = new List<Coordinate>();
            polygonCoordinates.AddRange(polygon.Coordinates.Select(coordinate =>
                new Coordinate(coordinate.X, coordinate.Y)));

            zone.Coordinates = geometryFactory.CreatePolygon(polygonCoordinates.ToArray());
        }
        else
        {
            // Points are read as X = Lng, Y = Lat. CreatePolygon throws unless the ring is closed
            // with at least four points; a triangle A, B, C must be sent as A, B, C, A.
            zone.Coordinates = geometryFactory.CreatePolygon(model.Coordinates.Select
                (x => new Coordinate(x.Lng, x.Lat)).ToArray());
        }

        await _context.Zone.AddAsync(zone);
        // Saved immediately, together with any other pending changes in the context.
        await _context.SaveChangesAsync();

        return zone;
    }

    /// <summary>
    /// Only stages inserts; nothing is written until SaveChanges runs, for example through
    /// UnitOfWork.CommitAsync.
    /// </summary>
    public void AddZones (Zone[] zone)
    {
        _context.Zone.AddRange(zone);
    }

    /// <summary>
    /// Runs synchronously and saves nothing. It flags each zone and stamps UpdatedAt, and the
    /// change reaches the database only if the zones are tracked and a save follows.
    /// </summary>
    public void MarkDeleteZonesAsync (Zone[] zones)
    {
        foreach (var zone in zones)
        {
            zone.IsDeleted = true;
            zone.UpdatedAt = DateTime.UtcNow;
        }
    }

}
