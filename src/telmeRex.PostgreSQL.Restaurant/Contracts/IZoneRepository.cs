/*
 * Declares zone lookup, listing, creation and deletion. Only AddZones and MarkDeleteZonesAsync are
 * synchronous: they return void and take Zone arrays.
 */
using telmeRex.Models.Zone.Common;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface IZoneRepository
{
    Task<Zone> GetZoneAsync(Guid id, bool tracking);
    Task<bool> DeleteZoneAsync(Zone zone);
    Task<ZoneDto[]> GetZonesAsync(Guid restaurantId);
    Task<Zone> CreateZoneAsync(ZoneCreateModel model);
    void AddZones(Zone[] zone);
    void MarkDeleteZonesAsync(Zone[] zones);

    /// <summary>
    /// tracking and the token are optional, and restaurantIds must be passed as a read-only
    /// collection.
    /// </summary>
    Task<Zone[]> SelectZonesAsync(
        IReadOnlyCollection<Guid> restaurantIds,
        bool tracking = false,
        CancellationToken cancellationToken = default);
}
