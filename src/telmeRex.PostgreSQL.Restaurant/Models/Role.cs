/*
 * Enumeration with a single member, Manager, whose underlying value is zero.
 */
namespace telmeRex.PostgreSQL.Restaurant.Models;

public enum Role
{
    Manager,
}
