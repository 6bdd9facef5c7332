/*
 * Projects restaurant database entities (dishes, categories, orders, restaurants and saved
 * delivery addresses) into customer-facing DTOs as IQueryable extension methods, so each mapping
 * stays part of the caller's query and runs only when that query is enumerated. Restaurant
 * mappings choose delivery figures by delivery type: takeaway settings, or the best non-deleted
 * zone containing the customer's point. Schedules are narrowed to entries that are not deleted and
 * whose optional date range covers the current date. Category periods are built by a private
 * helper from the first schedule entry matching today's weekday.
 */
using Microsoft.EntityFrameworkCore;
using telmeRex.Models.Category.Customer;
using telmeRex.Models.Common.Extensions;
using telmeRex.Models.Dish.Customer;
using telmeRex.Models.Order.Common;
using telmeRex.Models.Order.Customer;
using telmeRex.Models.Order.Customer.CustomerDeliveryAddress;
using telmeRex.Models.Restaurant.Common;
using telmeRex.Models.Restaurant.Customer;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.Shared.Enums;
using NetTopologySuite.Geometries;
using System.Linq;

namespace telmeRex.PostgreSQL.Restaurant.Helpers;

/// <summary>
/// Сопоставитель модели ресторана и клиентской модели
/// </summary>
public static class CustomerMapper
{
  /// <summary>
  /// Сопоставить модель блюда с клиентской моделью
  /// </summary>
  public static IQueryable<CustomerDishDto> MapDishToCustomerDto(this IQueryable<Dish> dishes, Guid menuId, string url)
  {
    // MenuId comes from the argument, not from the dish, and Categories keeps only non-deleted
    // categories of that same menu, so a dish shared across menus shows only the categories of the
    // requested one.
    return dishes
      .Select(dish => new CustomerDishDto
      {
        Id = dish.Id,
        Title = dish.Title,
        Description = dish.Description,
        Price = dish.Price,
        Image = ImageHelper.GetDishImageUrl(url, dish.Image),
        IsAddition = dish.IsAddition,
        IsHidden = dish.IsHidden,
        MenuId = menuId,
        Categories = dish.DishCategories
          .Where(dc => dc.Category.MenuId == menuId && !dc.Category.IsDeleted)
          .Select(x => x.CategoryId)
          .ToArray(),
        Params = dish.DishParams.Select(
          x => new CustomerDishDtoParam
          {
            Id = x.Id,
            Name = x.Param,
            Value = x.Value
          }).ToArray(),
        Additions = dish.Additions.Select(x => x.DishId)
          .ToArray()
      });
  }

  /// <summary>
  /// Maps categories and attaches today's active period, computed from each category's schedule
  /// against the supplied UTC time and converted with the restaurant time zone offset.
  /// </summary>
  public static IQueryable<CustomerCategoryDto> MapCategoriesToCustomerDto(this IQueryable<Category> query,
    DateTime utcNow, int restaurantTimeZone)
  {
    return query
      .Select(category => new CustomerCategoryDto
      {
        Id = category.Id,
        Title = category.Title,
        Description = category.Description,
        MenuId = category.MenuId,
        Code = category.Code,
        Sort = category.Sort,
        ActivePeriodAtCurrentDay = BuildActivePeriodDto(category.Schedule, utcNow, restaurantTimeZone)
      });
  }

  /// <summary>
  /// Returns the period during which the category is active on the current day, or null when it has
  /// no schedule for that day.
  /// </summary>
  private static ActivePeriodDto? BuildActivePeriodDto(
    List<telmeRex.Models.Category.Common.CategorySchedule>? schedule,
    DateTime utcNow,
    int restaurantTimeZone)
  {
    // The weekday is taken from utcNow itself and cast to its DayOfWeek number, Sunday being 0 and
    // Saturday 6; when several entries list that day, the first in list order wins.
    var currentDaySchedule = schedule?.FirstOrDefault(s => s.Days.Contains((int)utcNow.DayOfWeek));
    if (currentDaySchedule == null)
    {
      // A null schedule and a schedule with no entry for today both end here, leaving
      // ActivePeriodAtCurrentDay null.
      return null;
    }

    (DateTime dateTimeFrom, DateTime dateTimeTo) =
      utcNow.ToDateTimePeriod(currentDaySchedule.TimeFrom, currentDaySchedule.TimeTo, DateTimeKind.Utc);

    // The current time and both period bounds are built in UTC first and only then converted with
    // restaurantTimeZone, so all three values share the same offset.
    return new ActivePeriodDto
    {
      RestaurantDateTime = utcNow.ToDateTimeDto(restaurantTimeZone),
      DateTimeFrom = dateTimeFrom.ToDateTimeDto(restaurantTimeZone),
      DateTimeTo = dateTimeTo.ToDateTimeDto(restaurantTimeZone)
    };
  }

  /// <summary>
  /// Maps orders with their restaurant, status, zone delivery time and non-deleted positions.
  /// </summary>
  public static IQueryable<CustomerOrderDto> MapOrdersToCustomerOrderDto(this IQueryable<Order> orders)
  {
    // The status message is the enum description of OrderState for the stored status number, and
    // each position keeps its own stored Price rather than the dish's current price.
    return orders.Select(order => new CustomerOrderDto
    {
      Id = order.Id,
      GroupId = order.GroupId,
      Date = order.Date,
      Address = order.Address,
      Restaurant = new CustomerRestaurantOrderDto
      {
        Id = order.Restaurant.Id,
        Title = order.Restaurant.Title
      },
      OrderStatus = new CustomerOrderStatusOrderDto
      {
        Status = order.Status,
        Message = ((OrderState)order.Status).GetEnumDescription()
      },
      DeliveryTime = order.Zone.DeliveryTime,
      Positions = order.OrderPositions
        .Where(op => !op.IsDeleted)
        .Select(op => new CustomerOrderPositionItem
        {
          Id = op.Id,
          DishId = op.DishId,
          Title = op.Dish.Title,
          Price = op.Price,
          Count = op.Count
        }),
      CreatedAt = order.CreatedAt,
      UpdatedAt = order.UpdatedAt,
      IsDeleted = order.IsDeleted,
      AddressDetails = order.AddressDetails
    });
  }
  
  /// <summary>
  /// Сопоставить модель ресторана c клиентской моделью
  /// </summary>
  public static IQueryable<CustomerRestaurantDto> MapRestaurantToCustomerRestaurantDto(this IQueryable<telmeRex.PostgreSQL.Restaurant.Models.Restaurant> query, Point point, string url, DeliveryType deliveryType)
  {
    // The current UTC time is read once, so every restaurant in the query is filtered against the
    // same date. A schedule entry is kept when it is not deleted and its date range includes that
    // date, with a missing DateFrom or DateTo leaving that side open.
    var dt = DateTime.UtcNow;
    // For delivery, MinDeliveryTime and MinOrderSum both come from the same zone: the fastest zone
    // containing the point, with ties broken by the lower minimum sum. For example, zones with (30
    // min, 500), (30 min, 300) and (45 min, 100) give 30 minutes and 300.
    return query.Select(x => new CustomerRestaurantDto
    {
      Id = x.Id,
      Brand = new CommonRestaurantBrandDto
      {
        Id = x.Brand.Id,
        Title = x.Brand.Title
      },
      Title = x.Title,
      Logo = ImageHelper.GetRestaurantLogoUrl(url, x.Logo),
      Background = ImageHelper.GetRestaurantBackgroundUrl(url, x.Background),
      Address = x.Address,
      HasDelivery = x.HasDelivery,
      HasTakeAway = x.HasTakeAway,
      HasDiscount = x.HasDiscount,
      HasGift = x.HasGift,
      Kitchens = x.Kitchens,
      Schedule = RestaurantScheduleHelper.GroupForCustomer(x.RestaurantSchedules.Where(s =>
        !s.IsDeleted
        && (!s.DateFrom.HasValue || s.DateFrom.Value.Date <= dt.Date)
        && (!s.DateTo.HasValue || s.DateTo.Value.Date >= dt.Date))),
      IsActive = x.IsActive,
      Settings = x.Settings,
      MinDeliveryTime = deliveryType == DeliveryType.TakeAway
        ? x.TakeAwaySettings.TakeAwayPreparationTime
        : x.Zones.Where(z => !z.IsDeleted && z.Coordinates.Intersects(point)).OrderBy(z => z.DeliveryTime).ThenBy(z => z.MinOrderSum).Select(z => z.DeliveryTime).First(),
      AvgRating = x.AvgRating,
      MinOrderSum = deliveryType == DeliveryType.TakeAway
        ? x.TakeAwaySettings.TakeAwayMinOrderSum
        : x.Zones.Where(z => !z.IsDeleted && z.Coordinates.Intersects(point)).OrderBy(z => z.DeliveryTime).ThenBy(z => z.MinOrderSum).Select(z => z.MinOrderSum).First(),
      AvgPrice = x.AvgPrice,
      CreatedAt = x.CreatedAt
    });
  }
  
  /// <summary>
  /// Сопоставить модель с клиентской моделью
  /// </summary>
  public static IQueryable<CustomerDeliveryAddressIdentifiedDto> MapToCustomerDeliveryAddressDto(this IQueryable<CustomerDeliveryAddress> query)
  {
    // Flattens the nested address into a flat DTO, with Coordinates.Lat and Lng becoming Latitude
    // and Longitude.
    return query.Select(x => new CustomerDeliveryAddressIdentifiedDto
    {
      Id = x.Id,
      Latitude = x.Address.Coordinates.Lat,
      Longitude = x.Address.Coordinates.Lng,
      City = x.Address.City,
      Street = x.Address.Street,
      Entrance = x.Address.Entrance,
      Flat = x.Address.Flat,
      Floor = x.Address.Floor,
      DoorPhone = x.Address.DoorPhone,
      Comment = x.Address.Comment,
      FullAddress = x.Address.FullAddress,
      ShortAddress = x.Address.ShortAddress,
      RegionIsoCode = x.Address.RegionIsoCode
    });
  }

  /// <summary>
  /// Сопоставить модель ресторана c клиентской моделью
  /// </summary>
  public static IQueryable<CustomerRestaurantDetailsDto> MapRestaurantToCustomerRestaurantDetailsDto(
    this IQueryable<telmeRex.PostgreSQL.Restaurant.Models.Restaurant> query, Point point, string url, DeliveryType deliveryType, DateTime currentDateTime)
  {
    // Mirrors the restaurant list mapping, adding legal details from Settings. The schedule date
    // filter uses the caller's currentDateTime instead of reading the clock, and zones are chosen
    // by the same fastest, then cheapest, ordering.
    return query.Select(x => new CustomerRestaurantDetailsDto
    {
      Logo = ImageHelper.GetRestaurantLogoUrl(url, x.Logo),
      Background = ImageHelper.GetRestaurantBackgroundUrl(url, x.Background),
      Name = x.Title,
      Address = x.Address,
      Kitchens = x.Kitchens,
      MinDeliveryTime = deliveryType == DeliveryType.TakeAway
        ? x.TakeAwaySettings.TakeAwayPreparationTime
        : x.Zones.Where(z => !z.IsDeleted && z.Coordinates.Intersects(point)).OrderBy(z => z.DeliveryTime).ThenBy(z => z.MinOrderSum).Select(z => z.DeliveryTime).First(),
      MinOrderSum = deliveryType == DeliveryType.TakeAway
        ? x.TakeAwaySettings.TakeAwayMinOrderSum
        : x.Zones.Where(z => !z.IsDeleted && z.Coordinates.Intersects(point)).OrderBy(z => z.DeliveryTime).ThenBy(z => z.MinOrderSum).Select(z => z.MinOrderSum).First(),
      AvgPrice = x.AvgPrice,
      AvgRating = x.AvgRating,
      HasDiscount = x.HasDiscount,
      HasGift = x.HasGift,
      Schedule = RestaurantScheduleHelper.GroupForCustomer(x.RestaurantSchedules.Where(s =>
        !s.IsDeleted
        && (!s.DateFrom.HasValue || s.DateFrom.Value.Date <= currentDateTime.Date)
        && (!s.DateTo.HasValue || s.DateTo.Value.Date >= currentDateTime.Date))),
      LegalName = x.Settings.LegalName,
      Phone = x.Settings.Phone,
      Inn = x.Settings.Inn,
      Ogrn = x.Settings.Ogrn
    });
  }
}
