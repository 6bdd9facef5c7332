/*
 * Admin input for creating a manager with login, names and restaurants; Restaurants starts as an
 * empty list.
 */
namespace telmeRex.Models.Manager.Admin;

public class AdminManagerCreateModel
{
    public Guid UserId { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public List<Guid> Restaurants { get; set; } = new();
}
