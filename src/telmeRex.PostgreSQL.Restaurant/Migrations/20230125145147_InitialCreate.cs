/*
 * Builds the restaurant-service schema in one PostgreSQL migration: PostGIS first, then tables in
 * an order where each referenced table already exists, seed rows for worker_settings, an index on
 * each foreign-key column, and two SQL functions. Most tables share a database-generated uuid key,
 * insert-time now() timestamps and an is_deleted flag defaulting to false. get_stuck_orders moves
 * orders out of a waiting status once their newest matching status message is too old, and logs
 * each change in order_status. get_commit_orders stamps commit_at on up to p_limit uncommitted
 * orders, oldest updated_at first, whose newest status message equals p_sent_message. Both lock
 * with FOR UPDATE SKIP LOCKED, so a caller passes over rows another transaction holds instead of
 * waiting, and both return the changed rows.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using NetTopologySuite.Geometries;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using NpgsqlTypes;
using telmeRex.PostgreSQL.Restaurant.Context;

#nullable disable

namespace telmeRex.PostgreSQL.Restaurant.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TelmeRexContext))]
    [Migration("20230125145147_InitialCreate")]
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Enables the PostGIS extension before any table is created, because restaurant, zone
            // and order declare geography columns whose types exist only once PostGIS is
            // installed.
            migrationBuilder.AlterDatabase()
                .Annotation("Npgsql:PostgresExtension:postgis", ",,");

            // Created before restaurant and restaurant_manager, whose brand_id foreign keys point
            // here. The id default lets an insert omit the key and have PostgreSQL fill in a
            // random uuid. created_at and updated_at get now() only when the row is inserted, so a
            // later update leaves updated_at unchanged unless the statement sets it.
            migrationBuilder.CreateTable(
                name: "brand",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    title = table.Column<string>(type: "text", nullable: true),
                    created_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    updated_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    is_deleted = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false)
                },
                constraints: table =>
                {
                    // Named explicitly with the _pk suffix, as every key in this migration is; a
                    // later migration that drops or alters this key has to use this exact name.
                    table.PrimaryKey("brand_pk", x => x.id);
                });

            // Stores delivery addresses per customer, with the address kept as jsonb and mapped to
            // a plain string, so the database does not check its shape. customer_id has no foreign
            // key, so any uuid is accepted, and the table has no timestamp columns.
            migrationBuilder.CreateTable(
                name: "customer_delivery_addresses",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    customer_id = table.Column<Guid>(type: "uuid", nullable: false),
                    is_deleted = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    address = table.Column<string>(type: "jsonb", nullable: true)
                },
                constraints: table =>
                {
                    // This table has no foreign keys, and no other table in this migration
                    // references it.
                    table.PrimaryKey("customer_delivery_addresses_pk", x => x.id);
                });

            // Dishes carry no restaurant or menu id of their own; they reach a menu only through
            // dish_category rows, which link a dish to a category that belongs to a menu. price,
            // is_addition and is_hidden have no defaults, so every insert must supply them.
            migrationBuilder.CreateTable(
                name: "dish",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    title = table.Column<string>(type: "text", nullable: true),
                    description = table.Column<string>(type: "text", nullable: true),
                    code = table.Column<string>(type: "text", nullable: true),
                    price = table.Column<int>(type: "integer", nullable: false),
                    image = table.Column<string>(type: "text", nullable: true),
                    is_addition = table.Column<bool>(type: "boolean", nullable: false),
                    is_hidden = table.Column<bool>(type: "boolean", nullable: false),
                    created_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    updated_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    is_deleted = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false)
                },
                constraints: table =>
                {
                    // Created before dish_addition, dish_param, dish_category and order_position,
                    // all of which reference dish.id.
                    table.PrimaryKey("dish_pk", x => x.id);
                });

            // Stores manager accounts. user_id is a required uuid without a foreign key, and role
            // is a plain integer. Unlike most tables here, it has updated_at but no created_at.
            migrationBuilder.CreateTable(
                name: "manager",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    user_id = table.Column<Guid>(type: "uuid", nullable: false),
                    username = table.Column<string>(type: "text", nullable: true),
                    password = table.Column<string>(type: "text", nullable: true),
                    first_name = table.Column<string>(type: "text", nullable: true),
                    last_name = table.Column<string>(type: "text", nullable: true),
                    role = table.Column<int>(type: "integer", nullable: false),
                    updated_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    is_deleted = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false)
                },
                constraints: table =>
                {
                    // Referenced by restaurant_manager.manager_id, so this table must exist before
                    // that one.
                    table.PrimaryKey("manager_pk", x => x.id);
                });

            // Holds one row per background worker. The integer id is an identity by-default
            // column, which still accepts the explicit ids given by the InsertData call further
            // down. name is required and limited to 100 characters, and both run timestamps start
            // at the time the row is inserted.
            migrationBuilder.CreateTable(
                name: "worker_settings",
                columns: table => new
                {
                    id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    name = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    period = table.Column<int>(type: "integer", nullable: false),
                    last_run_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    next_run_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    is_enabled = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false)
                },
                constraints: table =>
                {
                    // No foreign keys lead into or out of worker_settings; nothing else in this
                    // schema refers to it.
                    table.PrimaryKey("worker_settings_pk", x => x.id);
                });

            // Depends on brand and is the parent of most later tables. Position is stored twice,
            // in different forms: lat and lng as required doubles, and take_away_point as a
            // PostGIS geography point that may be null. kitchens is an integer array, and settings
            // and take_away_settings are jsonb mapped to strings.
            migrationBuilder.CreateTable(
                name: "restaurant",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    brand_id = table.Column<Guid>(type: "uuid", nullable: false),
                    title = table.Column<string>(type: "text", nullable: true),
                    address = table.Column<string>(type: "text", nullable: true),
                    lat = table.Column<double>(type: "double precision", nullable: false),
                    lng = table.Column<double>(type: "double precision", nullable: false),
                    take_away_point = table.Column<Point>(type: "geography (point)", nullable: true),
                    has_delivery = table.Column<bool>(type: "boolean", nullable: false),
                    has_take_away = table.Column<bool>(type: "boolean", nullable: false),
                    has_discount = table.Column<bool>(type: "boolean", nullable: false),
                    has_gift = table.Column<bool>(type: "boolean", nullable: false),
                    kitchens = table.Column<int[]>(type: "integer[]", nullable: true),
                    is_active = table.Column<bool>(type: "boolean", nullable: false),
                    avg_rating = table.Column<float>(type: "real", nullable: false),
                    avg_price = table.Column<int>(type: "integer", nullable: false),
                    logo = table.Column<string>(type: "text", nullable: true),
                    background = table.Column<string>(type: "text", nullable: true),
                    created_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    updated_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    is_deleted = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    time_zone = table.Column<int>(type: "integer", nullable: false),
                    settings = table.Column<string>(type: "jsonb", nullable: true),
                    take_away_settings = table.Column<string>(type: "jsonb", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("restaurant_pk", x => x.id);
                    // No onDelete is given, so the constraint uses no action: deleting a brand
                    // fails while any restaurant still points at it. Because brand_id is non-null,
                    // every restaurant row must name an existing brand.
                    table.ForeignKey(
                        name: "restaurant_brand_id_fk",
                        column: x => x.brand_id,
                        principalTable: "brand",
                        principalColumn: "id");
                });

            // Links one dish to another: dish_id and parent_dish_id both reference dish.id.
            // Neither column is unique, so one parent can list several additions and the same dish
            // can be an addition to several parents.
            migrationBuilder.CreateTable(
                name: "dish_addition",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    dish_id = table.Column<Guid>(type: "uuid", nullable: false),
                    parent_dish_id = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("dish_addition_pk", x => x.id);
                    table.ForeignKey(
                        name: "dish_addition_dish_id_fk",
                        column: x => x.dish_id,
                        principalTable: "dish",
                        principalColumn: "id");
                    // Second foreign key into the same dish table; deleting a dish fails while it
                    // appears on either side of a dish_addition row.
                    table.ForeignKey(
                        name: "dish_addition_parent_dish_id_fk",
                        column: x => x.parent_dish_id,
                        principalTable: "dish",
                        principalColumn: "id");
                });

            // Free-form name and value pairs for a dish, both stored as nullable text; a dish may
            // have any number of them.
            migrationBuilder.CreateTable(
                name: "dish_param",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    dish_id = table.Column<Guid>(type: "uuid", nullable: false),
                    param = table.Column<string>(type: "text", nullable: true),
                    value = table.Column<string>(type: "text", nullable: true),
                    created_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    updated_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()")
                },
                constraints: table =>
                {
                    table.PrimaryKey("dish_param_pk", x => x.id);
                    // dish_param references only dish; deleting a dish fails while it still has
                    // parameter rows.
                    table.ForeignKey(
                        name: "dish_param_dish_id_fk",
                        column: x => x.dish_id,
                        principalTable: "dish",
                        principalColumn: "id");
                });

            // Links an organisation to a restaurant. Only restaurant_id is checked against another
            // table; organisation_id accepts any uuid.
            migrationBuilder.CreateTable(
                name: "allowed_restaurant",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    organisation_id = table.Column<Guid>(type: "uuid", nullable: false),
                    restaurant_id = table.Column<Guid>(type: "uuid", nullable: false),
                    updated_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    is_deleted = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("allowed_restaurant_pk", x => x.id);
                    table.ForeignKey(
                        name: "allowed_restaurant_restaurant_id_fk",
                        column: x => x.restaurant_id,
                        principalTable: "restaurant",
                        principalColumn: "id");
                });

            // Holds one settings row per restaurant, enforced by the unique index created further
            // down. The four has_*_api booleans have no defaults, so inserts must set each one.
            // Each of the three jsonb columns holds the settings for the delivery channel named in
            // the column.
            migrationBuilder.CreateTable(
                name: "delivery_settings",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    restaurant_id = table.Column<Guid>(type: "uuid", nullable: false),
                    has_zones_api = table.Column<bool>(type: "boolean", nullable: false),
                    has_menu_api = table.Column<bool>(type: "boolean", nullable: false),
                    has_stop_list_api = table.Column<bool>(type: "boolean", nullable: false),
                    has_send_order_api = table.Column<bool>(type: "boolean", nullable: false),
                    api_delivery_settings = table.Column<string>(type: "jsonb", nullable: true),
                    email_delivery_settings = table.Column<string>(type: "jsonb", nullable: true),
                    telegram_bot_delivery_settings = table.Column<string>(type: "jsonb", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("delivery_settings_pk", x => x.id);
                    table.ForeignKey(
                        name: "delivery_settings_restaurant_id_fk",
                        column: x => x.restaurant_id,
                        principalTable: "restaurant",
                        principalColumn: "id");
                });

            // date_from is required and date_to may be null, so a menu's range can be open-ended.
            // avg_price has no default, so the inserting code must provide a value.
            migrationBuilder.CreateTable(
                name: "menu",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    restaurant_id = table.Column<Guid>(type: "uuid", nullable: false),
                    title = table.Column<string>(type: "text", nullable: true),
                    avg_price = table.Column<int>(type: "integer", nullable: false),
                    is_active = table.Column<bool>(type: "boolean", nullable: false),
                    is_special = table.Column<bool>(type: "boolean", nullable: false),
                    date_from = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    date_to = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    created_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    updated_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    is_deleted = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("menu_pk", x => x.id);
                    table.ForeignKey(
                        name: "menu_restaurant_id_fk",
                        column: x => x.restaurant_id,
                        principalTable: "restaurant",
                        principalColumn: "id");
                });

            // A promotion tied to one restaurant. type, distributing, condition_type,
            // exception_type and period_mode are plain integers, and type_data, condition_data and
            // exception_data are jsonb columns beside their matching integers. Both date bounds
            // may be null.
            migrationBuilder.CreateTable(
                name: "promo",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    restaurant_id = table.Column<Guid>(type: "uuid", nullable: false),
                    date_from = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    date_to = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    type = table.Column<int>(type: "integer", nullable: false),
                    distributing = table.Column<int>(type: "integer", nullable: false),
                    condition_type = table.Column<int>(type: "integer", nullable: false),
                    exception_type = table.Column<int>(type: "integer", nullable: false),
                    is_deleted = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    period_mode = table.Column<int>(type: "integer", nullable: false),
                    product_types = table.Column<int[]>(type: "integer[]", nullable: true),
                    condition_data = table.Column<string>(type: "jsonb", nullable: true),
                    exception_data = table.Column<string>(type: "jsonb", nullable: true),
                    type_data = table.Column<string>(type: "jsonb", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("promo_pk", x => x.id);
                    table.ForeignKey(
                        name: "promo_restaurant_id_fk",
                        column: x => x.restaurant_id,
                        principalTable: "restaurant",
                        principalColumn: "id");
                });

            // Each row is one image source string for a restaurant; a restaurant can have any
            // number of them.
            migrationBuilder.CreateTable(
                name: "restaurant_image",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    restaurant_id = table.Column<Guid>(type: "uuid", nullable: false),
                    source = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("restaurant_image_pk", x => x.id);
                    table.ForeignKey(
                        name: "restaurant_image_restaurant_id_fk",
                        column: x => x.restaurant_id,
                        principalTable: "restaurant",
                        principalColumn: "id");
                });

            // Links managers, brands and restaurants. Only restaurant_id is required; manager_id
            // and brand_id are nullable, and a null foreign-key column is not checked, so a row
            // may name a restaurant with neither a manager nor a brand.
            migrationBuilder.CreateTable(
                name: "restaurant_manager",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    manager_id = table.Column<Guid>(type: "uuid", nullable: true),
                    restaurant_id = table.Column<Guid>(type: "uuid", nullable: false),
                    brand_id = table.Column<Guid>(type: "uuid", nullable: true),
                    created_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    updated_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    is_deleted = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("restaurant_manager_pk", x => x.id);
                    // Depends on brand, manager and restaurant, which is why this table comes
                    // after all three.
                    table.ForeignKey(
                        name: "restaurant_manager_brand_id_fk",
                        column: x => x.brand_id,
                        principalTable: "brand",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "restaurant_manager_manager_id_fk",
                        column: x => x.manager_id,
                        principalTable: "manager",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "restaurant_manager_restaurant_id_fk",
                        column: x => x.restaurant_id,
                        principalTable: "restaurant",
                        principalColumn: "id");
                });

            // Schedule rows for a restaurant. time_from and time_to are times of day with no date
            // or zone, days is an integer array, and date_from and date_to are optional full
            // timestamps.
            migrationBuilder.CreateTable(
                name: "restaurant_schedule",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    restaurant_id = table.Column<Guid>(type: "uuid", nullable: false),
                    date_from = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    date_to = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    days = table.Column<int[]>(type: "integer[]", nullable: true),
                    time_from = table.Column<TimeOnly>(type: "time without time zone", nullable: false),
                    time_to = table.Column<TimeOnly>(type: "time without time zone", nullable: false),
                    is_deleted = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("restaurant_schedule_pk", x => x.id);
                    table.ForeignKey(
                        name: "restaurant_schedule_restaurant_id_fk",
                        column: x => x.restaurant_id,
                        principalTable: "restaurant",
                        principalColumn: "id");
                });

            // Area for a restaurant. coordinates is a required PostGIS geography polygon, whereas
            // center uses PostgreSQL's built-in geometric circle type, which is not a PostGIS
            // type. Unlike the schedule tables, time_from and time_to here are full timestamps
            // with a time zone, not times of day.
            migrationBuilder.CreateTable(
                name: "zone",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    restaurant_id = table.Column<Guid>(type: "uuid", nullable: false),
                    coordinates = table.Column<Polygon>(type: "geography (polygon)", nullable: false),
                    delivery_time = table.Column<int>(type: "integer", nullable: false),
                    min_order_sum = table.Column<int>(type: "integer", nullable: false),
                    price = table.Column<int>(type: "integer", nullable: false),
                    center = table.Column<NpgsqlCircle>(type: "circle", nullable: true),
                    time_from = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    time_to = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    days = table.Column<int[]>(type: "integer[]", nullable: true),
                    created_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    updated_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    is_deleted = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false)
                },
                constraints: table =>
                {
                    // Created before order because order.zone_id references this key.
                    table.PrimaryKey("zone_pk", x => x.id);
                    table.ForeignKey(
                        name: "zone_restaurant_id_fk",
                        column: x => x.restaurant_id,
                        principalTable: "restaurant",
                        principalColumn: "id");
                });

            // Must follow menu, whose id menu_id references. sort is nullable; in ascending order
            // PostgreSQL puts rows with no sort value last by default.
            migrationBuilder.CreateTable(
                name: "category",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    menu_id = table.Column<Guid>(type: "uuid", nullable: false),
                    title = table.Column<string>(type: "text", nullable: true),
                    code = table.Column<string>(type: "text", nullable: true),
                    sort = table.Column<int>(type: "integer", nullable: true),
                    description = table.Column<string>(type: "text", nullable: true),
                    created_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    updated_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    is_deleted = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    schedule = table.Column<string>(type: "jsonb", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("category_pk", x => x.id);
                    table.ForeignKey(
                        name: "category_menu_id_fk",
                        column: x => x.menu_id,
                        principalTable: "menu",
                        principalColumn: "id");
                });

            // Same time-of-day and day-array shape as restaurant_schedule, but tied to a promo and
            // without date bounds.
            migrationBuilder.CreateTable(
                name: "promo_schedule",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    promo_id = table.Column<Guid>(type: "uuid", nullable: false),
                    days = table.Column<int[]>(type: "integer[]", nullable: true),
                    time_from = table.Column<TimeOnly>(type: "time without time zone", nullable: false),
                    time_to = table.Column<TimeOnly>(type: "time without time zone", nullable: false),
                    is_deleted = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("promo_schedule_pk", x => x.id);
                    table.ForeignKey(
                        name: "promo_schedule_promo_id_fk",
                        column: x => x.promo_id,
                        principalTable: "promo",
                        principalColumn: "id");
                });

            // order is a reserved word, so it must be quoted in SQL. EF quotes it here, and the
            // raw SQL below doubles the quotes, which the verbatim string turns into a quoted
            // identifier. group_id defaults to a new uuid, so each order has a group of its own
            // unless the insert sets one. commit_at stays null until get_commit_orders claims the
            // order; one call gives every claimed order the same value, since now() is the
            // transaction start time. In that function, a null p_limit means no limit, zero claims
            // nothing and a negative value raises an error.
            migrationBuilder.CreateTable(
                name: "order",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    restaurant_id = table.Column<Guid>(type: "uuid", nullable: false),
                    transaction_id = table.Column<Guid>(type: "uuid", nullable: true),
                    group_id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    zone_id = table.Column<Guid>(type: "uuid", nullable: true),
                    customer_id = table.Column<Guid>(type: "uuid", nullable: false),
                    status = table.Column<byte>(type: "smallint", nullable: false),
                    persons = table.Column<int>(type: "integer", nullable: false),
                    address = table.Column<string>(type: "text", nullable: true),
                    coordinates = table.Column<Point>(type: "geography (point)", nullable: true),
                    phone = table.Column<string>(type: "text", nullable: true),
                    date = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    comment = table.Column<string>(type: "text", nullable: true),
                    is_take_away = table.Column<bool>(type: "boolean", nullable: false),
                    created_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    updated_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    commit_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    is_deleted = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    address_details = table.Column<string>(type: "jsonb", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("order_pk", x => x.id);
                    // restaurant_id is required, so each order must belong to an existing
                    // restaurant.
                    table.ForeignKey(
                        name: "order_restaurant_id_fk",
                        column: x => x.restaurant_id,
                        principalTable: "restaurant",
                        principalColumn: "id");
                    // zone_id is nullable, so an order without a zone passes this check; when it
                    // is set, the zone must exist.
                    table.ForeignKey(
                        name: "order_zone_id_fk",
                        column: x => x.zone_id,
                        principalTable: "zone",
                        principalColumn: "id");
                });

            // Join table between dish and category, so it comes after both; it is the only link
            // from a dish to a menu in this schema.
            migrationBuilder.CreateTable(
                name: "dish_category",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    dish_id = table.Column<Guid>(type: "uuid", nullable: false),
                    category_id = table.Column<Guid>(type: "uuid", nullable: false),
                    created_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    updated_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    is_deleted = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("dish_category_pk", x => x.id);
                    table.ForeignKey(
                        name: "dish_category_category_id_fk",
                        column: x => x.category_id,
                        principalTable: "category",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "dish_category_dish_id_fk",
                        column: x => x.dish_id,
                        principalTable: "dish",
                        principalColumn: "id");
                });

            // One line of an order. count and price are required integers, and the line keeps its
            // own price column, separate from dish.price.
            migrationBuilder.CreateTable(
                name: "order_position",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    dish_id = table.Column<Guid>(type: "uuid", nullable: false),
                    order_id = table.Column<Guid>(type: "uuid", nullable: false),
                    count = table.Column<int>(type: "integer", nullable: false),
                    price = table.Column<int>(type: "integer", nullable: false),
                    created_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    updated_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    is_deleted = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("order_position_pk", x => x.id);
                    table.ForeignKey(
                        name: "order_position_dish_id_fk",
                        column: x => x.dish_id,
                        principalTable: "dish",
                        principalColumn: "id");
                    // order_position is created after order so that this reference can be checked;
                    // deleting an order fails while it still has positions.
                    table.ForeignKey(
                        name: "order_position_order_id_fk",
                        column: x => x.order_id,
                        principalTable: "order",
                        principalColumn: "id");
                });

            // Status history for orders, with no updated_at or is_deleted column. created_by is
            // required and created_at defaults to now(). Both functions below match rows here by
            // message text: get_commit_orders compares only the single newest row of an order,
            // while get_stuck_orders takes the newest row carrying a given message and ignores
            // newer rows with other messages.
            migrationBuilder.CreateTable(
                name: "order_status",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    order_id = table.Column<Guid>(type: "uuid", nullable: false),
                    status = table.Column<byte>(type: "smallint", nullable: false),
                    message = table.Column<string>(type: "text", nullable: true),
                    created_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    created_by = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("order_status_pk", x => x.id);
                    table.ForeignKey(
                        name: "order_status_order_id_fk",
                        column: x => x.order_id,
                        principalTable: "order",
                        principalColumn: "id");
                });

            // A rating ties to both an order and a restaurant, each checked by a foreign key;
            // user_id is not. value is a plain integer with no range constraint.
            migrationBuilder.CreateTable(
                name: "rating",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false, defaultValueSql: "gen_random_uuid()"),
                    restaurant_id = table.Column<Guid>(type: "uuid", nullable: false),
                    order_id = table.Column<Guid>(type: "uuid", nullable: false),
                    user_id = table.Column<Guid>(type: "uuid", nullable: false),
                    value = table.Column<int>(type: "integer", nullable: false),
                    created_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()"),
                    updated_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "now()")
                },
                constraints: table =>
                {
                    table.PrimaryKey("rating_pk", x => x.id);
                    // Rating references order, which is why rating is created near the end, after
                    // the order table exists.
                    table.ForeignKey(
                        name: "rating_order_id_fk",
                        column: x => x.order_id,
                        principalTable: "order",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "rating_restaurant_id_fk",
                        column: x => x.restaurant_id,
                        principalTable: "restaurant",
                        principalColumn: "id");
                });

            // Seeds eleven worker rows with explicit ids, and columnTypes gives the store type of
            // each value. last_run_at and next_run_at are left out of the column list, so they
            // take their now() defaults. is_enabled is set true for every row, although its column
            // default is false.
            migrationBuilder.InsertData(
                table: "worker_settings",
                columns: new[] { "id", "is_enabled", "name", "period" },
                columnTypes: new[] { "integer", "boolean", "character varying(100)", "integer" },
                values: new object[,]
                {
                    { 1, true, "ClearDraftOrdersWorker", 60 },
                    { 2, true, "ResendOrderWorker", 5 },
                    { 3, true, "CancelOutdatedMenuOrdersWorker", 10 },
                    { 4, true, "CancelOutdatedZoneOrdersWorker", 15 },
                    { 5, true, "AveragePriceWorker", 86400 },
                    { 6, true, "AverageRatingWorker", 86400 },
                    { 7, true, "MenuSyncWorker", 180 },
                    { 8, true, "StopListSyncWorker", 180 },
                    { 10, true, "ZoneSyncWorker", 180 },
                    { 11, true, "CheckStuckOrdersWorker", 10 },
                    { 12, true, "SendOrdersWorker", 1 }
                });

            // PostgreSQL indexes primary keys but not referencing columns, so from here each
            // foreign-key column gets its own index. These indexes serve lookups of child rows by
            // parent id and the checks that run when a parent row is deleted or its key changes.
            migrationBuilder.CreateIndex(
                name: "allowed_restaurant_restaurant_id_ix",
                table: "allowed_restaurant",
                column: "restaurant_id");

            migrationBuilder.CreateIndex(
                name: "category_menu_id_ix",
                table: "category",
                column: "menu_id");

            // First of two indexes on delivery_settings.restaurant_id; this one is not unique.
            migrationBuilder.CreateIndex(
                name: "delivery_settings_restaurant_id_ix",
                table: "delivery_settings",
                column: "restaurant_id");

            // The unique index limits delivery_settings to one row per restaurant: inserting a
            // second row with the same restaurant_id fails with a unique violation.
            migrationBuilder.CreateIndex(
                name: "IX_delivery_settings_restaurant_id",
                table: "delivery_settings",
                column: "restaurant_id",
                unique: true);

            // dish_addition is indexed on both of its dish columns, so a lookup from either side
            // can use an index.
            migrationBuilder.CreateIndex(
                name: "dish_addition_dish_id_ix",
                table: "dish_addition",
                column: "dish_id");

            migrationBuilder.CreateIndex(
                name: "dish_addition_parent_dish_id_ix",
                table: "dish_addition",
                column: "parent_dish_id");

            migrationBuilder.CreateIndex(
                name: "dish_category_category_id_ix",
                table: "dish_category",
                column: "category_id");

            migrationBuilder.CreateIndex(
                name: "dish_category_dish_id_ix",
                table: "dish_category",
                column: "dish_id");

            migrationBuilder.CreateIndex(
                name: "dish_param_dish_id_ix",
                table: "dish_param",
                column: "dish_id");

            migrationBuilder.CreateIndex(
                name: "menu_restaurant_id_ix",
                table: "menu",
                column: "restaurant_id");

            migrationBuilder.CreateIndex(
                name: "order_restaurant_id_ix",
                table: "order",
                column: "restaurant_id");

            // B-tree indexes in PostgreSQL also store null keys, so orders without a zone are
            // included in this index.
            migrationBuilder.CreateIndex(
                name: "order_zone_id_ix",
                table: "order",
                column: "zone_id");

            migrationBuilder.CreateIndex(
                name: "order_position_dish_id_ix",
                table: "order_position",
                column: "dish_id");

            migrationBuilder.CreateIndex(
                name: "order_position_order_id_ix",
                table: "order_position",
                column: "order_id");

            migrationBuilder.CreateIndex(
                name: "order_status_order_id_ix",
                table: "order_status",
                column: "order_id");

            migrationBuilder.CreateIndex(
                name: "promo_restaurant_id_ix",
                table: "promo",
                column: "restaurant_id");

            migrationBuilder.CreateIndex(
                name: "promo_schedule_promo_id_ix",
                table: "promo_schedule",
                column: "promo_id");

            migrationBuilder.CreateIndex(
                name: "rating_order_id_ix",
                table: "rating",
                column: "order_id");

            migrationBuilder.CreateIndex(
                name: "rating_restaurant_id_ix",
                table: "rating",
                column: "restaurant_id");

            migrationBuilder.CreateIndex(
                name: "restaurant_brand_id_ix",
                table: "restaurant",
                column: "brand_id");

            migrationBuilder.CreateIndex(
                name: "restaurant_image_restaurant_id_ix",
                table: "restaurant_image",
                column: "restaurant_id");

            migrationBuilder.CreateIndex(
                name: "restaurant_manager_brand_id_ix",
                table: "restaurant_manager",
                column: "brand_id");

            // manager_id and brand_id are nullable; their indexes still include rows where they
            // are null.
            migrationBuilder.CreateIndex(
                name: "restaurant_manager_manager_id_ix",
                table: "restaurant_manager",
                column: "manager_id");

            migrationBuilder.CreateIndex(
                name: "restaurant_manager_restaurant_id_ix",
                table: "restaurant_manager",
                column: "restaurant_id");

            migrationBuilder.CreateIndex(
                name: "restaurant_schedule_restaurant_id_ix",
                table: "restaurant_schedule",
                column: "restaurant_id");

            // Last index. The raw SQL that follows runs only after every table it names exists.
            migrationBuilder.CreateIndex(
                name: "zone_restaurant_id_ix",
                table: "zone",
                column: "restaurant_id");

            // Comes last because PostgreSQL by default checks a sql function body when it is
            // created, so every table it names must already exist. In get_stuck_orders, the newest
            // status row with the given message is compared with now() minus the timeout in
            // seconds. With timeout 900, a row at 12:00 and now() at 12:20, 12:00 < 12:05, so the
            // order is picked. With no matching row, max is null and the order is skipped. The
            // insert into order_status runs even though nothing reads its output, and the message
            // literal is chosen by comparing new_status with p_new_payment_status.
            migrationBuilder.Sql(@"
CREATE FUNCTION get_stuck_orders(
    p_payment_timeout integer, p_sending_timeout integer, p_user_id uuid,
    p_await_payment_message text, p_sending_message text,
    p_new_payment_status smallint, p_new_sent_status smallint,
    p_await_payment_status smallint, p_sending_status smallint)
RETURNS SETOF ""order"" LANGUAGE sql AS $$
    WITH stuck AS (
        SELECT o.id,
               CASE WHEN o.status = p_await_payment_status THEN p_new_payment_status ELSE p_new_sent_status END AS new_status
        FROM ""order"" o
        WHERE (o.status = p_await_payment_status
                  AND (SELECT max(s.created_at) FROM order_status s
                       WHERE s.order_id = o.id AND s.message = p_await_payment_message)
                      < now() - make_interval(secs => p_payment_timeout))
           OR (o.status = p_sending_status
                  AND (SELECT max(s.created_at) FROM order_status s
                       WHERE s.order_id = o.id AND s.message = p_sending_message)
                      < now() - make_interval(secs => p_sending_timeout))
        FOR UPDATE SKIP LOCKED
    ), statuses AS (
        INSERT INTO order_status (order_id, status, message, created_by)
        SELECT id, new_status, CASE WHEN new_status = p_new_payment_status THEN 'Оплата' ELSE 'Отправлен' END, p_user_id FROM stuck
    )
    UPDATE ""order"" o SET status = stuck.new_status, updated_at = now()
    FROM stuck WHERE o.id = stuck.id
    RETURNING o.*;
$$;

CREATE FUNCTION get_commit_orders(
    p_limit integer, p_user_id uuid, p_sent_message text,
    p_source_payment_type smallint, p_target_payment_type smallint)
RETURNS SETOF ""order"" LANGUAGE sql AS $$
    WITH picked AS (
        SELECT o.id
        FROM ""order"" o
        WHERE o.commit_at IS NULL
          AND (SELECT s.message FROM order_status s
               WHERE s.order_id = o.id ORDER BY s.created_at DESC LIMIT 1) = p_sent_message
        ORDER BY o.updated_at
        LIMIT p_limit
        FOR UPDATE SKIP LOCKED
    )
    UPDATE ""order"" o SET commit_at = now()
    FROM picked WHERE o.id = picked.id
    RETURNING o.*;
$$;");
        }
    }
}
