/*
 * Maps Order to the order table, the row that order_position, order_status and rating rows point
 * back to, while each order points at a restaurant and a zone through indexed foreign keys.
 * Besides scalar columns it holds a PostGIS point and an owned AddressDetails object stored as
 * JSON inside the row. The database fills id, group_id, created_at and updated_at on insert when
 * EF leaves them out.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

public class OrderModelConfiguration : IEntityTypeConfiguration<Order>
{
    public void Configure(EntityTypeBuilder<Order> builder)
    {
        // order is an SQL reserved word; the name works because EF's PostgreSQL provider quotes
        // identifiers in the SQL it writes.
        builder.ToTable("order");

        builder.HasIndex(e => e.RestaurantId, "order_restaurant_id_ix");
        builder.HasIndex(e => e.ZoneId, "order_zone_id_ix");

        builder.Property(e => e.Id)
            .HasDefaultValueSql("gen_random_uuid()")
            .HasColumnName("id");
        builder.Property(e => e.RestaurantId).HasColumnName("restaurant_id");
        builder.Property(e => e.TransactionId).HasColumnName("transaction_id");
        // group_id also defaults to a fresh uuid, so an order inserted with GroupId at its CLR
        // default lands in a group of its own; orders share a group only when the same value is
        // set on each.
        builder.Property(e => e.GroupId).HasDefaultValueSql("gen_random_uuid()").HasColumnName("group_id");
        builder.Property(e => e.ZoneId).HasColumnName("zone_id");
        builder.Property(e => e.CustomerId).HasColumnName("customer_id");
        builder.Property(e => e.Status).HasColumnName("status");
        builder.Property(e => e.Persons).HasColumnName("persons");
        builder.Property(e => e.Address).HasColumnName("address");
        // ToJson stores AddressDetails as one JSON document in the address_details column instead
        // of a separate table, and EF can still translate filters on its members.
        builder.OwnsOne(e => e.AddressDetails, b => b.ToJson("address_details"));
        // geography (point) is a PostGIS type, so the database needs the PostGIS extension for
        // this column.
        builder.Property(e => e.Coordinates).HasColumnType("geography (point)").HasColumnName("coordinates");
        builder.Property(e => e.Phone).HasColumnName("phone");
        builder.Property(e => e.Date).HasColumnType("timestamp with time zone").HasColumnName("date");
        builder.Property(e => e.Comment).HasColumnName("comment");
        builder.Property(e => e.IsTakeAway).HasColumnName("is_take_away");
        builder.Property(e => e.CreatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("created_at");
        builder.Property(e => e.UpdatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("updated_at");
        // commit_at has no default, unlike created_at and updated_at, so it holds only what the
        // application sets.
        builder.Property(e => e.CommitAt).HasColumnType("timestamp with time zone").HasColumnName("commit_at");
        builder.Property(e => e.IsDeleted).HasDefaultValue(false).HasColumnName("is_deleted");

        builder.HasOne(d => d.Restaurant).WithMany(p => p.Orders)
            .HasForeignKey(d => d.RestaurantId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("order_restaurant_id_fk");

        builder.HasOne(d => d.Zone).WithMany(p => p.Orders)
            .HasForeignKey(d => d.ZoneId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("order_zone_id_fk");

        builder.HasKey(e => e.Id).HasName("order_pk");
    }
}
