/*
 * Manager as returned to admins: id, names and role names.
 */
namespace telmeRex.Models.Manager.Admin;

public class AdminManagerDto
{
    public Guid Id { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string[] Roles { get; set; }
}
