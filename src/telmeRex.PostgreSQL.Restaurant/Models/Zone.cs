/*
 * Restaurant delivery zone: a polygon area with delivery time, minimum order sum, price, days and
 * time window. Center is filled only when the zone is built from a point and radius.
 */
using telmeRex.Models.Common;
using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using NpgsqlTypes;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class Zone
{
    public Zone()
    {
        Orders = new HashSet<Order>();
    }
    public Guid Id { get; set; }
    public Guid RestaurantId { get; set; }
    public Polygon Coordinates { get; set; }
    public int DeliveryTime { get; set; }
    public int MinOrderSum { get; set; }
    public int Price { get; set; }
    public NpgsqlCircle? Center { get; set; }
    /// <summary>
    /// Full DateTime values, unlike the TimeOnly fields in the schedule models.
    /// </summary>
    public DateTime TimeFrom { get; set; }
    public DateTime TimeTo { get; set; }
    public int[] Days { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
    public virtual Restaurant Restaurant { get; set; }
    public virtual ICollection<Order> Orders { get; set; }
}
