/*
 * Holds the PostgreSQL connection string as a nullable settings property.
 */
namespace telmeRex.PostgreSQL.Restaurant.Helpers;

public class PostgreDbSettings
{
    public string? ConnectionString { get; set; }
}
