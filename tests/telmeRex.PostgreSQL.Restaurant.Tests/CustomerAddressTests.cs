/*
 * Runs one customer's delivery addresses through create, list, duplicate check, update and delete.
 * A fresh customer id keeps other tests' rows out of the list.
 */
using telmeRex.Models.Order.Customer.CustomerDeliveryAddress;
using telmeRex.PostgreSQL.Restaurant.Repositories;

namespace telmeRex.PostgreSQL.Restaurant.Tests;

[Collection(DbCollection.Name)]
public class CustomerAddressTests(DbFixture fixture)
{
    [Fact]
    public async Task AddressesAreCreatedListedFoundUpdatedAndDeleted()
    {
        await using var context = fixture.CreateContext();
        var repository = new CustomerAddressRepository(context);
        // A new customer id, so listing returns only the two addresses created here.
        var customerId = Guid.NewGuid();
        var address = new CustomerDeliveryAddressDto { Latitude = 55.75, Longitude = 37.61, City = "Moscow", Street = "Arbat", Flat = "5" };

        var id = await repository.CreateDeliveryAddressAsync(customerId, address);
        var otherId = await repository.CreateDeliveryAddressAsync(customerId, new CustomerDeliveryAddressDto { City = "Kazan", Street = "Baumana" });

        var listed = (await repository.SelectDeliveryAddressAsync(customerId)).Single(x => x.Id == id);
        Assert.Equal((55.75, 37.61, "Moscow", "Arbat", "5"), (listed.Latitude, listed.Longitude, listed.City, listed.Street, listed.Flat));
        // The duplicate check ignores case in city and street. Its last argument is an address id
        // to leave out, so excluding otherId still finds the Moscow/Arbat address, while excluding
        // id finds nothing.
        Assert.True(await repository.IsAddressExistAsync(customerId, "MOSCOW", "arbat", otherId));
        Assert.False(await repository.IsAddressExistAsync(customerId, "Moscow", "Arbat", id));
        Assert.False(await repository.IsAddressExistAsync(Guid.NewGuid(), "Moscow", "Arbat", null));

        // The tracked entity is updated from the edited DTO; Longitude stays 37.61 because the DTO
        // still holds it.
        var existing = await repository.FindDeliveryAddressAsync(id, tracking: true);
        address.Latitude = 59.93;
        address.Street = "Nevsky";
        await repository.UpdateDeliveryAddressAsync(existing!, address);
        var found = (await repository.FindDeliveryAddressAsync(id))!.Address;
        // Stored coordinates come back as Lat and Lng on the loaded address.
        Assert.Equal((59.93, 37.61, "Nevsky"), (found.Coordinates.Lat, found.Coordinates.Lng, found.Street));

        // After deletion the Kazan address neither loads, lists nor counts as a duplicate.
        await repository.DeleteDeliveryAddressAsync((await repository.FindDeliveryAddressAsync(otherId, tracking: true))!);
        Assert.Null(await repository.FindDeliveryAddressAsync(otherId));
        Assert.Equal([id], (await repository.SelectDeliveryAddressAsync(customerId)).Select(x => x.Id));
        Assert.False(await repository.IsAddressExistAsync(customerId, "Kazan", "Baumana", null));
    }
}
