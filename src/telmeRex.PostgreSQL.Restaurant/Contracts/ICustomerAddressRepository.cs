/*
 * Declares the operations that list, create, load, update and delete a customer's delivery
 * addresses, plus a duplicate check by city and street.
 */
using telmeRex.Models.Order.Customer.CustomerDeliveryAddress;
using telmeRex.PostgreSQL.Restaurant.Models;
using Point = NetTopologySuite.Geometries.Point;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface ICustomerAddressRepository
{
    Task<CustomerDeliveryAddressIdentifiedDto[]> SelectDeliveryAddressAsync(Guid customerId);
    /// <summary>
    /// Creation returns only the new address's Guid, not the stored entity.
    /// </summary>
    Task<Guid> CreateDeliveryAddressAsync(Guid customerId, CustomerDeliveryAddressDto customerDeliveryAddress);
    Task<CustomerDeliveryAddress?> FindDeliveryAddressAsync(Guid id, bool tracking = false);
    Task UpdateDeliveryAddressAsync(CustomerDeliveryAddress existDeliveryAddress, CustomerDeliveryAddressDto newDeliveryAddress);
    Task DeleteDeliveryAddressAsync(CustomerDeliveryAddress existDeliveryAddress);
    /// <summary>
    /// The optional id lets the duplicate check be made for an existing address as well as for a
    /// new one.
    /// </summary>
    Task<bool> IsAddressExistAsync(Guid customerId, string city, string street, Guid? id);
}
