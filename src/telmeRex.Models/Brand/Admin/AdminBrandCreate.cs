/*
 * Admin input for creating a brand; only its title is supplied.
 */
namespace telmeRex.Models.Brand.Admin;

public class AdminBrandCreate
{
    public string Title { get; set; }
}
