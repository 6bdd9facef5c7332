/*
 * Manager update input: the create fields without UserId, with Restaurants starting empty.
 */
namespace telmeRex.Models.Manager.Admin;

public class AdminManagerUpdateModel
{
    public string Username { get; set; }
    public string Password { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public List<Guid> Restaurants { get; set; } = new();
}
