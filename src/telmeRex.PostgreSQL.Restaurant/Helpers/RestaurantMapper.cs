/*
 * Projects restaurant entities into DTOs through extension methods on IQueryable, so each mapping
 * is appended to the query as a Select expression and runs only when the caller enumerates the
 * result. Each method stands alone and is chained onto a query the caller has already filtered.
 * Related collections are reduced to arrays of identifiers, and navigation properties such as
 * Restaurant are read inside the projection.
 */
using telmeRex.Models.Category.Restaurant;
using telmeRex.Models.Dish.Restaurant;
using telmeRex.Models.Menu.Restaurant;
using telmeRex.Models.Promo.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Helpers;

public static class RestaurantMapper
{
    /// <summary>
    /// Map dish to RestaurantDishDto.
    /// </summary>
    public static IQueryable<RestaurantDishDto> MapDishToDto(this IQueryable<Dish> dishes, Guid menuId, string url)
    {
        // MenuId is not read from the dish; every row gets the menuId argument, so the caller must
        // pass a dish query already limited to that menu. Categories, Params and Additions keep
        // only identifiers: Params takes each DishParam's own Id, while Additions takes each
        // addition's DishId.
        return dishes.Select(dish => new RestaurantDishDto
        {
            Id = dish.Id,
            Title = dish.Title,
            Description = dish.Description,
            Price = dish.Price,
            Image = ImageHelper.GetDishImageUrl(url, dish.Image),
            IsAddition = dish.IsAddition,
            IsHidden = dish.IsHidden,
            MenuId = menuId,
            Categories = dish.DishCategories.Select(x=>x.CategoryId).ToArray(),
            Params = dish.DishParams.Select(x=>x.Id).ToArray(),
            Additions = dish.Additions.Select(x=>x.DishId).ToArray(),
            CreatedAt = dish.CreatedAt,
            UpdatedAt = dish.UpdatedAt,
            IsDeleted = dish.IsDeleted
        });
    }

    /// <summary>
    /// Map category to RestaurantCategoryDto.
    /// </summary>
    public static IQueryable<RestaurantCategoryDto> MapCategoryToDto(
        this IQueryable<Models.Category> categories)
    {
        // Copies category columns one to one, and Schedule is passed through as stored, with no
        // filtering.
        return categories.Select(category => new RestaurantCategoryDto
        {
            Id = category.Id,
            MenuId = category.MenuId,
            Title = category.Title,
            Description = category.Description,
            Code = category.Code,
            Sort = category.Sort,
            Schedule = category.Schedule,
            CreatedAt = category.CreatedAt,
            UpdatedAt = category.UpdatedAt,
            IsDeleted = category.IsDeleted
        });
    }

    /// <summary>
    /// Map menu to RestaurantMenuDto.
    /// </summary>
    public static IQueryable<RestaurantMenuDto> MapMenuToDto(this IQueryable<Models.Menu> menus)
    {
        // The nested Restaurant object carries only the owning restaurant's Id, Title and Address.
        return menus.Select(menu => new RestaurantMenuDto
        {
            Id = menu.Id,
            Restaurant = new RestaurantRestMenuDto
            {
                Id = menu.Restaurant.Id,
                Title = menu.Restaurant.Title,
                Address = menu.Restaurant.Address
            },
            Title = menu.Title,
            IsActive = menu.IsActive,
            DateFrom = menu.DateFrom,
            DateTo = menu.DateTo,
            CreatedAt = menu.CreatedAt,
            UpdatedAt = menu.UpdatedAt,
            IsDeleted = menu.IsDeleted
        });
    }

    public static IQueryable<RestaurantPromoDto> MapPromoToDto(this IQueryable<Promo> query)
    {
        // IsActive is computed when the query runs. A promo that is not deleted counts as active
        // when it has no end date or its DateTo lies after the current UTC time. For example, a
        // DateTo one hour ahead gives true and one hour past gives false. DateFrom is not checked,
        // so a promo that starts later still counts as active. Schedule drops entries flagged
        // IsDeleted, so every returned entry has IsDeleted false.
        return query.Select(x => new RestaurantPromoDto
        {
            Id = x.Id,
            RestaurantId = x.RestaurantId,
            RestaurantAddress = x.Restaurant.Address,
            RestaurantName = x.Restaurant.Title,
            DateFrom = x.DateFrom,
            DateTo = x.DateTo,
            Type = x.Type,
            TypeData = x.TypeData,
            Distributing = x.Distributing,
            ConditionType = x.ConditionType,
            ConditionData = x.ConditionData,
            ExceptionType = x.ExceptionType,
            ExceptionData = x.ExceptionData,
            IsDeleted = x.IsDeleted,
            IsActive = !x.IsDeleted && (x.DateTo == null || x.DateTo > DateTime.UtcNow),
            ProductTypes = x.ProductTypes,
            PeriodMode = x.PeriodMode,
            Schedule = x.PromoSchedules.Where(s => !s.IsDeleted).Select(s => new RestaurantPromoScheduleDto
            {
                Id = s.Id,
                PromoId = s.PromoId,
                Days = s.Days,
                TimeFrom = s.TimeFrom,
                TimeTo = s.TimeTo,
                IsDeleted = s.IsDeleted
            })
        });
    }
}
