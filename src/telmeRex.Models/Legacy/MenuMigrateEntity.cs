/*
 * Copies the scalar columns of the Menu entity, including its validity window, flags and audit
 * fields, but leaves out AvgPrice and the navigation properties.
 */
namespace telmeRex.Models.Legacy;

public class MenuMigrateEntity
{
    public Guid Id { get; set; }
    public Guid RestaurantId { get; set; }
    public string Title { get; set; }
    public bool IsActive { get; set; }
    public bool IsSpecial { get; set; }
    public DateTime DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
}
