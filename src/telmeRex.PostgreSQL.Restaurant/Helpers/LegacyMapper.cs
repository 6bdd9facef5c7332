/*
 * Extension methods copy migration entities into the restaurant models field by field. Menus,
 * categories, dishes and dish-category links map one to one, keeping their ids and audit fields.
 * The flat nutrition row of a dish is split into separate parameter rows. None of the methods
 * touch a database; callers persist the results.
 */
using telmeRex.Models.Legacy;
using telmeRex.PostgreSQL.Restaurant.Models;
using CategoryModel = telmeRex.PostgreSQL.Restaurant.Models.Category;
using MenuModel = telmeRex.PostgreSQL.Restaurant.Models.Menu;

namespace telmeRex.PostgreSQL.Restaurant.Helpers;

public static class LegacyMapper
{
    /// <summary>
    /// Ids are carried over unchanged, so references between migrated menus, categories and dishes
    /// stay valid.
    /// </summary>
    public static MenuModel MapToMenu(this MenuMigrateEntity entity)
    {
        return new MenuModel
        {
            Id = entity.Id,
            RestaurantId = entity.RestaurantId,
            Title = entity.Title,
            IsActive = entity.IsActive,
            IsSpecial = entity.IsSpecial,
            DateFrom = entity.DateFrom,
            DateTo = entity.DateTo,
            CreatedAt = entity.CreatedAt,
            UpdatedAt = entity.UpdatedAt,
            IsDeleted = entity.IsDeleted
        };
    }

    public static CategoryModel MapToCategory(this CategoryMigrateEntity entity)
    {
        return new CategoryModel
        {
            Id = entity.Id,
            MenuId = entity.MenuId,
            Title = entity.Title,
            Code = entity.Code,
            Sort = entity.Sort,
            Description = entity.Description,
            CreatedAt = entity.CreatedAt,
            UpdatedAt = entity.UpdatedAt,
            IsDeleted = entity.IsDeleted
        };
    }

    /// <summary>
    /// The explicit int cast narrows Price; if the source type has a fraction, it is truncated,
    /// e.g. 199.9 becomes 199. The dish holds no category reference; DishCategory rows link the
    /// two.
    /// </summary>
    public static Dish MapToDish(this DishMigrateEntity entity)
    {
        return new Dish
        {
            Id = entity.Id,
            Title = entity.Title,
            Description = entity.Description,
            Code = entity.Code,
            Price = (int)entity.Price,
            Image = entity.Image,
            IsAddition = entity.IsAddition,
            IsHidden = entity.IsHidden,
            CreatedAt = entity.CreatedAt,
            UpdatedAt = entity.UpdatedAt,
            IsDeleted = entity.IsDeleted
        };
    }

    /// <summary>
    /// This is a plain copy of one link row. Category and dish must be mapped with the same ids for
    /// it to resolve.
    /// </summary>
    public static DishCategory MapToDishCategory(this DishCategoryMigrateEntity entity)
    {
        return new DishCategory
        {
            Id = entity.Id,
            CategoryId = entity.CategoryId,
            DishId = entity.DishId,
            CreatedAt = entity.CreatedAt,
            UpdatedAt = entity.UpdatedAt,
            IsDeleted = entity.IsDeleted
        };
    }

    /// <summary>
    /// Turns one flat row into up to five name/value rows, one per non-empty field, in a fixed
    /// order: weight/volume, proteins, carbohydrates, fats, kcal. A row with every field empty
    /// yields an empty list. Each call generates new Guids, so mapping the same entity twice
    /// produces distinct rows rather than matching ids. The Param text is stored verbatim as the
    /// label.
    /// </summary>
    public static List<DishParam> MapToDishParams(this DishParamsMigrateEntity entity)
    {
        var result = new List<DishParam>();
        // One timestamp is taken per call so all rows from one entity share the same CreatedAt and
        // UpdatedAt.
        var now = DateTime.UtcNow;

        if (!string.IsNullOrEmpty(entity.WeightVolume))
        {
            result.Add(new DishParam
            {
                Id = Guid.NewGuid(),
                DishId = entity.DishId,
                Param = "Вес/Объем",
                Value = entity.WeightVolume,
                CreatedAt = now,
                UpdatedAt = now
            });
        }

        if (!string.IsNullOrEmpty(entity.Proteins))
        {
            result.Add(new DishParam
            {
                Id = Guid.NewGuid(),
                DishId = entity.DishId,
                Param = "Белки",
                Value = entity.Proteins,
                CreatedAt = now,
                UpdatedAt = now
            });
        }

        if (!string.IsNullOrEmpty(entity.Carbohydrates))
        {
            result.Add(new DishParam
            {
                Id = Guid.NewGuid(),
                DishId = entity.DishId,
                Param = "Углеводы",
                Value = entity.Carbohydrates,
                CreatedAt = now,
                UpdatedAt = now
            });
        }

        if (!string.IsNullOrEmpty(entity.Fats))
        {
            result.Add(new DishParam
            {
                Id = Guid.NewGuid(),
                DishId = entity.DishId,
                Param = "Жиры",
                Value = entity.Fats,
                CreatedAt = now,
                UpdatedAt = now
            });
        }

        if (!string.IsNullOrEmpty(entity.Kcal))
        {
            result.Add(new DishParam
            {
                Id = Guid.NewGuid(),
                DishId = entity.DishId,
                Param = "Ккал",
                Value = entity.Kcal,
                CreatedAt = now,
                UpdatedAt = now
            });
        }

        return result;
    }
}
