/*
 * Legacy category row matching the category table columns except schedule, with timestamps and a
 * soft-delete flag.
 */
namespace telmeRex.Models.Legacy;

public class CategoryMigrateEntity
{
    public Guid Id { get; set; }
    public Guid MenuId { get; set; }
    public string Title { get; set; }
    public string Code { get; set; }
    public int? Sort { get; set; }
    public string Description { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
}
