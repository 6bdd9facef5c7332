/*
 * Legacy dish row; its Price is decimal while current dish models hold int, so copying it into
 * them needs an explicit conversion.
 */
namespace telmeRex.Models.Legacy;

public class DishMigrateEntity
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string Code { get; set; }
    public decimal Price { get; set; }
    public string Image { get; set; }
    public bool IsAddition { get; set; }
    public bool IsHidden { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
}
