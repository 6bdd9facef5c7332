using Microsoft.EntityFrameworkCore;
using telmeRex.Models.Order.Customer.CustomerDeliveryAddress;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Context;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.Models.Address.Customer;
using telmeRex.Models.Common;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

/// <summary>
/// Provides access to the <see cref="CustomerDeliveryAddress"/> collection in the database.
/// </summary>
public class CustomerAddressRepository : ICustomerAddressRepository
{
    private readonly TelmeRexContext _context;

    /// <summary>
    /// Initializes a new instance of the <see cref="CustomerAddressRepository"/> class,
    /// injects database context async.
    /// The context is shared across all methods.
    /// </summary>
    /// <param name="context">
    /// Database context to work with.
    /// </param>
    public CustomerAddressRepository(TelmeRexContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Get all customer address by customer id from the database.
    /// </summary>
    /// <param name="customerId">Customer identifier.</param>
    /// <returns>A Task that represents the asynchronous operation.</returns>
    public Task<CustomerDeliveryAddressIdentifiedDto[]> SelectDeliveryAddressAsync(Guid customerId)
    {
        return _context.CustomerDeliveryAddresses
            .Where(x => x.CustomerId == customerId && !x.IsDeleted)
            .MapToCustomerDeliveryAddressDto()
            .ToArrayAsync();
    }

    /// <summary>
    /// Create customer address by customer id from the database.
    /// </summary>
    /// <param name="customerId">Customer identifier.</param>
    /// <param name="customerDeliveryAddress">
    /// <see cref="CustomerDeliveryAddressDto"/> Customer Delivery Address object.
    /// </param>
    /// <returns>A Task that represents the asynchronous operation.</returns>
    public async Task<Guid> CreateDeliveryAddressAsync(
        Guid customerId,
        CustomerDeliveryAddressDto customerDeliveryAddress)
    {
        var deliveryAddress = new DeliveryAddress
        {
            Coordinates = new ZonePoint(
                customerDeliveryAddress.Longitude,
                customerDeliveryAddress.Latitude),
            City = customerDeliveryAddress.City,
            Street = customerDeliveryAddress.Street,
            Entrance = customerDeliveryAddress.Entrance,
            Flat = customerDeliveryAddress.Flat,
            Floor = customerDeliveryAddress.Floor,
            DoorPhone = customerDeliveryAddress.DoorPhone,
            Comment = customerDeliveryAddress.Comment,
            FullAddress = customerDeliveryAddress.FullAddress,
            ShortAddress = customerDeliveryAddress.ShortAddress,
            RegionIsoCode = customerDeliveryAddress.RegionIsoCode,
        };

        var customerDeliveryAddressDbo = new CustomerDeliveryAddress
        {
            CustomerId = customerId,
            Address = deliveryAddress,
            IsDeleted = false,
        };

        _context.Add(customerDeliveryAddressDbo);
        await _context.SaveChangesAsync();

        return customerDeliveryAddressDbo.Id;
    }

    /// <summary>
    /// Finds delivery address customers address by its id from the customer address collection in the database.
    /// </summary>
    /// <param name="id">The identifier of the delivery address to find.</param>
    /// <param name="tracking">Whether the query is tracking.</param>
    /// <returns>A Task that represents the asynchronous operation.</returns>
    public Task<CustomerDeliveryAddress?> FindDeliveryAddressAsync(Guid id, bool tracking = false)
    {
        var address = _context.CustomerDeliveryAddresses
            .AsQueryable();

        if (tracking)
        {
            address = address.AsTracking();
        }

        return address.FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted);
    }

    /// <summary>
    /// Update customer address by its identifier in the Customer Delivery Address collection in the database.
    /// </summary>
    /// <param name="existDeliveryAddress">
    /// The <see cref="CustomerDeliveryAddress"/> object.
    /// to be checked.
    /// </param>
    /// <param name="newDeliveryAddress">
    /// Item to be updated.
    /// </param>
    /// <returns>A Task that represents the asynchronous operation.</returns>
    public async Task UpdateDeliveryAddressAsync(
        CustomerDeliveryAddress existDeliveryAddress,
        CustomerDeliveryAddressDto newDeliveryAddress)
    {
        var deliveryAddress = new DeliveryAddress
        {
            Coordinates = new ZonePoint(
                newDeliveryAddress.Longitude,
                newDeliveryAddress.Latitude),
            City = newDeliveryAddress.City,
            Street = newDeliveryAddress.Street,
            Entrance = newDeliveryAddress.Entrance,
            Flat = newDeliveryAddress.Flat,
            Floor = newDeliveryAddress.Floor,
            DoorPhone = newDeliveryAddress.DoorPhone,
            Comment = newDeliveryAddress.Comment,
            FullAddress = newDeliveryAddress.FullAddress,
            ShortAddress = newDeliveryAddress.ShortAddress,
            RegionIsoCode = newDeliveryAddress.RegionIsoCode,
        };

        existDeliveryAddress.Address = deliveryAddress;
        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Delete customer address by its identifier in the Customer Delivery Address collection in the database.
    /// </summary>
    /// <param name="existDeliveryAddress">
    /// The <see cref="CustomerDeliveryAddress"/> object.
    /// to be checked.
    /// </param>
    /// <returns>A Task that represents the asynchronous operation.</returns>
    public async Task DeleteDeliveryAddressAsync(CustomerDeliveryAddress existDeliveryAddress)
    {
        existDeliveryAddress.IsDeleted = true;
        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Determines whether a sequence of chars
    /// exists in the Customer Delivery Address collection.
    /// </summary>
    /// <param name="customerId">Customer id.</param>
    /// <param name="city">Delivery customer address city.</param>
    /// <param name="street">Delivery customer address street.</param>
    /// <param name="id">Customer address id.</param>
    /// <returns>A Task that represents the asynchronous operation.</returns>
    public async Task<bool> IsAddressExistAsync(
        Guid customerId,
        string city,
        string street,
        Guid? id)
    {
        var addressExist = _context.CustomerDeliveryAddresses.AsQueryable();

        if (id != null)
        {
           addressExist = addressExist.Where(x => x.Id != id);
        }

        return await addressExist
            .AnyAsync(x => x.CustomerId == customerId &&
                string.Equals(x.Address.City.ToLower(), city.ToLower()) &&
                string.Equals(x.Address.Street.ToLower(), street.ToLower()) &&
                !x.IsDeleted);
    }
}
