/*
 * Runs the zone repository against the shared test database. One test creates a polygon zone and a
 * circle zone and reads them back through a second context. The other deletes a zone, then stages
 * an add and a delete through a unit of work. It checks that a separate repository sees each
 * change only after its commit.
 */
using NetTopologySuite.Geometries;
using telmeRex.Models.Common;
using telmeRex.Models.Zone.Common;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.PostgreSQL.Restaurant.Repositories;

namespace telmeRex.PostgreSQL.Restaurant.Tests;

[Collection(DbCollection.Name)]
public class ZoneTests(DbFixture fixture)
{
    /// <summary>
    /// A closed square ring: the last point repeats the first.
    /// </summary>
    private static readonly ZonePoint[] Ring = [new(37, 55), new(38, 55), new(38, 56), new(37, 56), new(37, 55)];

    [Fact]
    public async Task ZonesAreCreatedFromPolygonOrCircleAndRoundTrip()
    {
        await using var context = fixture.CreateContext();
        var restaurant = await Seed.RestaurantAsync(context);
        var repository = new ZoneRepository(context);

        var polygon = await repository.CreateZoneAsync(Model(restaurant.Id, Ring, null));
        // No coordinates are given, only a center and a radius, so the stored shape is built from
        // the circle.
        var circle = await repository.CreateZoneAsync(Model(restaurant.Id, [], new Center { Lat = 55.5f, Lng = 37.5f, Radius = 0.1f }));

        // Read through a new context, so the values come from the database and not from tracked
        // entities.
        var zones = await new ZoneRepository(fixture.CreateContext()).GetZonesAsync(restaurant.Id);
        Assert.Equal(Ring, zones.Single(x => x.Id == polygon.Id).Coordinates);
        var dto = zones.Single(x => x.Id == circle.Id);
        Assert.Equal((55.5f, 37.5f, 0.1f, 30), (dto.Center!.Lat, dto.Center.Lng, dto.Center.Radius, dto.DeliveryTime));
        var stored = await repository.GetZoneAsync(circle.Id, false);
        // The center is at 37.5 and the radius is 0.1, in the same units as the coordinates. 37.59
        // lies 0.09 away and is inside; 37.61 lies 0.11 away and is outside.
        Assert.True(stored.Coordinates.Contains(new Point(37.59, 55.5)));
        Assert.False(stored.Coordinates.Contains(new Point(37.61, 55.5)));
    }

    [Fact]
    public async Task ZonesAreDeletedAndStagedChangesTakeEffectOnCommit()
    {
        await using var context = fixture.CreateContext();
        var restaurant = await Seed.RestaurantAsync(context);
        var repository = new ZoneRepository(context);
        var created = await repository.CreateZoneAsync(Model(restaurant.Id, Ring, null));

        Assert.True(await repository.DeleteZoneAsync(await repository.GetZoneAsync(created.Id, true)));
        Assert.Null(await repository.GetZoneAsync(created.Id, false));

        var (factory, unitOfWork) = fixture.CreateUnitOfWork();
        var staged = new ZoneRepository(factory.DbContext);
        staged.AddZones([new Zone { RestaurantId = restaurant.Id, Coordinates = created.Coordinates, Days = [] }]);
        // The staged add is not yet visible to the first repository before CommitAsync.
        Assert.Empty(await repository.SelectZonesAsync([restaurant.Id]));
        await unitOfWork.CommitAsync();
        var zones = await staged.SelectZonesAsync([restaurant.Id], true);
        staged.MarkDeleteZonesAsync(zones);
        Assert.Single(zones);
        // The marked zone stays visible to the other repository until the second commit removes
        // it.
        Assert.Single(await repository.SelectZonesAsync([restaurant.Id]));
        await unitOfWork.CommitAsync();
        Assert.Empty(await repository.SelectZonesAsync([restaurant.Id]));
    }

    /// <summary>
    /// Shared create model, where only the restaurant, the ring and the center differ between
    /// calls.
    /// </summary>
    private static ZoneCreateModel Model(Guid restaurantId, ZonePoint[] coordinates, Center? center) => new()
    {
        RestaurantId = restaurantId, Coordinates = coordinates, Center = center, DeliveryTime = 30, MinOrderSum = 500,
        Price = 100, TimeFrom = DateTime.UtcNow, TimeTo = DateTime.UtcNow, Days = [1, 2]
    };
}
