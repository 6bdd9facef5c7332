/*
 * Customer order at one restaurant: the address as text, plus optional structured AddressDetails
 * and a geographic point, phone, date, number of persons, comment and take-away flag. Positions,
 * status history and ratings hang off it as child collections.
 */
using telmeRex.Models.Common;
using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class Order
{
    public Order()
    {
        OrderPositions = new HashSet<OrderPosition>();
        OrderStatuses = new HashSet<OrderStatus>();
        Ratings = new HashSet<Rating>();
    }
    public Guid Id { get; set; }
    public Guid RestaurantId { get; set; }
    public Guid? TransactionId { get; set; }
    public Guid GroupId { get; set; }
    public Guid? ZoneId { get; set; }
    public Guid CustomerId { get; set; }
    /// <summary>
    /// The current status is a raw byte; OrderStatus rows store the same byte type with a message,
    /// giving a history next to this value.
    /// </summary>
    public byte Status { get; set; }
    public int Persons { get; set; }
    public string Address { get; set; }
    public AddressDetails? AddressDetails { get; set; }
    /// <summary>
    /// Nullable, so an order can have an address string with no point.
    /// </summary>
    public Point? Coordinates { get; set; }
    public string Phone { get; set; }
    public DateTime Date { get; set; }
    public string Comment { get; set; }
    public bool IsTakeAway { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public DateTime? CommitAt { get; set; }
    public bool IsDeleted { get; set; }
    public virtual Restaurant Restaurant { get; set; }
    public virtual Zone Zone { get; set; }
    public virtual ICollection<OrderPosition> OrderPositions { get; set; }
    public virtual ICollection<OrderStatus> OrderStatuses { get; set; }
    public virtual ICollection<Rating> Ratings { get; set; }
}
