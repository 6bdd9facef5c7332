/*
 * Brand as returned to admins: id, title and creation time.
 */
namespace telmeRex.Models.Brand.Admin;

public class AdminBrandDto
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public DateTime CreatedAt { get; set; }
}
