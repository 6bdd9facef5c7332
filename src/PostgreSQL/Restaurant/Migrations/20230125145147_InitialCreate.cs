using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace telmeRex.PostgreSQL.Restaurant.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
    }
}
