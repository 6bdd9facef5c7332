/*
 * Central restaurant entity that many other models reference through RestaurantId. It holds brand
 * membership, a location, a take-away point and settings, service flags, kitchens, and settings,
 * logo and background values. Menus, zones, managers, allowed-restaurant links, orders, images,
 * ratings, schedules and promos hang off it as collections, and DeliverySettings is a single
 * navigation.
 */
using telmeRex.Models.Restaurant.Common;
using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class Restaurant
{
    /// <summary>
    /// Each collection starts as an empty HashSet, so children can be added to a new restaurant
    /// without null checks.
    /// </summary>
    public Restaurant()
    {
        Menus = new HashSet<Menu>();
        Zones = new HashSet<Zone>();
        RestaurantManagers = new HashSet<RestaurantManager>();
        AllowedRestaurants = new HashSet<AllowedRestaurant>();
        Orders = new HashSet<Order>();
        RestaurantImages = new HashSet<RestaurantImage>();
        Ratings = new HashSet<Rating>();
        RestaurantSchedules = new HashSet<RestaurantSchedule>();
        Promos = new HashSet<Promo>();
    }
    public Guid Id { get; set; }
    public Guid BrandId { get; set; }
    public string Title { get; set; }
    public string Address { get; set; }
    /// <summary>
    /// Lat and Lng are plain doubles, separate from the NetTopologySuite TakeAwayPoint; setting one
    /// does not change the other.
    /// </summary>
    public double Lat { get; set; }
    public double Lng { get; set; }
    public Point TakeAwayPoint { get; set; }
    public CommonRestaurantTakeAwaySettings TakeAwaySettings { get; set; }
    public bool HasDelivery { get; set; }
    public bool HasTakeAway { get; set; }
    public bool HasDiscount { get; set; }
    public bool HasGift { get; set; }
    public int[] Kitchens { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// AvgRating and AvgPrice are stored on the row; this class does not compute them from Ratings
    /// or Orders.
    /// </summary>
    public float AvgRating { get; set; }
    public int AvgPrice { get; set; }
    public CommonRestaurantSettings Settings { get; set; }
    public string Logo { get; set; }
    public string? Background { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
    public int TimeZone { get; set; }
    public virtual Brand Brand { get; set; }
    public virtual ICollection<Menu> Menus { get; set; }
    public virtual ICollection<Zone> Zones { get; set; }
    public virtual ICollection<RestaurantManager> RestaurantManagers { get; set; }
    public virtual ICollection<AllowedRestaurant> AllowedRestaurants { get; set; }
    public virtual ICollection<Order> Orders { get; set; }
    public virtual ICollection<RestaurantImage> RestaurantImages { get; set; }
    public virtual ICollection<Rating> Ratings { get; set; }
    public virtual ICollection<RestaurantSchedule> RestaurantSchedules { get; set; }
    public virtual ICollection<Promo> Promos { get; set; }
    /// <summary>
    /// A single reference rather than a collection, the counterpart of DeliverySettings.Restaurant.
    /// </summary>
    public virtual DeliverySettings DeliverySettings { get; set; }
}
