/*
 * Stores one delivery address for a customer, keyed by CustomerId, with an IsDeleted flag.
 */
using telmeRex.Models.Address.Customer;
using System;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class CustomerDeliveryAddress
{
    public Guid Id { get; set; }
    public Guid CustomerId { get; set; }
    public DeliveryAddress Address { get; set; }
    public bool IsDeleted { get; set; }
}
