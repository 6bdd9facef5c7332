/*
 * Projects restaurant, brand and manager queries into admin DTO shapes through IQueryable
 * extension methods, so each mapping stays part of the caller's query and runs only when it is
 * enumerated. The restaurant mapping also takes a base url that is combined with stored image
 * values.
 */
using telmeRex.Models.Restaurant.Admin;
using telmeRex.Models.Restaurant.Common;
using telmeRex.PostgreSQL.Restaurant.Models;
using Brand = telmeRex.PostgreSQL.Restaurant.Models.Brand;

namespace telmeRex.PostgreSQL.Restaurant.Helpers;

public static class AdminMapper
{
    /// <summary>
    /// The url is handed unchanged to ImageHelper for both Logo and Background, and brand fields
    /// are read through the Brand navigation within the same projection.
    /// </summary>
    public static IQueryable<AdminRestaurantDto> MapRestaurantToAdminRestaurantDto(this IQueryable<Models.Restaurant> restaurants, string url)
        => restaurants.Select(x => new AdminRestaurantDto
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
            IsActive = x.IsActive,
            Settings = x.Settings,
            CreatedAt = x.CreatedAt,
            UpdatedAt = x.UpdatedAt
        });

    public static IQueryable<telmeRex.Models.Brand.Admin.AdminBrandDto> MapBrandToAdminBrandDto(this IQueryable<Brand> brands)
        => brands.Select(x => new telmeRex.Models.Brand.Admin.AdminBrandDto
        {
            Id = x.Id,
            Title = x.Title,
            CreatedAt = x.CreatedAt
        });

    /// <summary>
    /// The manager's single Role is converted with ToString and wrapped in a one-element array, so
    /// Roles always holds exactly one entry.
    /// </summary>
    public static IQueryable<telmeRex.Models.Manager.Admin.AdminManagerDto> MapManagerToDto(this IQueryable<Manager> managers)
        => managers.Select(x => new telmeRex.Models.Manager.Admin.AdminManagerDto
        {
            Id = x.Id,
            FirstName = x.FirstName,
            LastName = x.LastName,
            Roles = new[] { x.Role.ToString() }
        });
    
}
