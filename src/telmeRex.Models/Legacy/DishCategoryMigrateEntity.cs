/*
 * Legacy link row between a category and a dish, with timestamps and a soft-delete flag.
 */
namespace telmeRex.Models.Legacy;

public class DishCategoryMigrateEntity
{
    public Guid Id { get; set; }
    public Guid CategoryId { get; set; }
    public Guid DishId { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
}
