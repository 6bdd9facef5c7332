/*
 * Holds a URL path string that is empty by default rather than null.
 */
namespace telmeRex.PostgreSQL.Restaurant.Helpers;

public class ImageSettings
{
    public string UrlPath { get; set; } = string.Empty;
}
