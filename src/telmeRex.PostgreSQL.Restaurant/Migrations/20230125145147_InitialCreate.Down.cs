/*
 * Reverses the initial schema migration on rollback: it first removes two PostgreSQL functions
 * with raw SQL, then drops the tables the migration created, one DropTable call per table, in a
 * fixed sequence that ends with brand.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace telmeRex.PostgreSQL.Restaurant.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Raw SQL is used because MigrationBuilder has no operation for dropping functions;
            // PostgreSQL accepts a bare function name only when that name is not overloaded, and
            // the statement fails if either function does not exist.
            migrationBuilder.Sql("DROP FUNCTION get_stuck_orders; DROP FUNCTION get_commit_orders;");

            migrationBuilder.DropTable(
                name: "allowed_restaurant");

            migrationBuilder.DropTable(
                name: "customer_delivery_addresses");

            migrationBuilder.DropTable(
                name: "delivery_settings");

            migrationBuilder.DropTable(
                name: "dish_addition");

            migrationBuilder.DropTable(
                name: "dish_category");

            migrationBuilder.DropTable(
                name: "dish_param");

            migrationBuilder.DropTable(
                name: "order_position");

            migrationBuilder.DropTable(
                name: "order_status");

            migrationBuilder.DropTable(
                name: "promo_schedule");

            migrationBuilder.DropTable(
                name: "rating");

            migrationBuilder.DropTable(
                name: "restaurant_image");

            migrationBuilder.DropTable(
                name: "restaurant_manager");

            migrationBuilder.DropTable(
                name: "restaurant_schedule");

            migrationBuilder.DropTable(
                name: "worker_settings");

            // The drops run in the listed order, ending with restaurant and brand; PostgreSQL
            // refuses to drop a table that another table's foreign key still references, so a new
            // table should be dropped before any table it references.
            migrationBuilder.DropTable(
                name: "category");

            migrationBuilder.DropTable(
                name: "dish");

            migrationBuilder.DropTable(
                name: "promo");

            migrationBuilder.DropTable(
                name: "order");

            migrationBuilder.DropTable(
                name: "manager");

            migrationBuilder.DropTable(
                name: "menu");

            migrationBuilder.DropTable(
                name: "zone");

            migrationBuilder.DropTable(
                name: "restaurant");

            migrationBuilder.DropTable(
                name: "brand");
        }
    }
}
