/*
 * Menu as returned to restaurant users, embedding a short restaurant summary with its activity
 * flag, validity dates, timestamps and soft-delete state.
 */
namespace telmeRex.Models.Menu.Restaurant;

public class RestaurantMenuDto
{
    public Guid Id { get; set; }
    public RestaurantRestMenuDto Restaurant { get; set; }
    public string Title { get; set; }
    public bool IsActive { get; set; }
    public DateTime DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
}
