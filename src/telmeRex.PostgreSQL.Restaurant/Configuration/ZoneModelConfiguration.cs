/*
 * Maps the Zone entity onto the "zone" table, including a PostGIS geography polygon for its area,
 * a time window, and soft-delete and audit columns. It links each zone to its restaurant through
 * an indexed foreign key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

public class ZoneModelConfiguration : IEntityTypeConfiguration<Zone>
{
    public void Configure(EntityTypeBuilder<Zone> builder)
    {
        builder.ToTable("zone");

        // The index on restaurant_id supports looking up a restaurant's zones, which the
        // Restaurant.Zones navigation below relies on.
        builder.HasIndex(e => e.RestaurantId, "zone_restaurant_id_ix");

        // gen_random_uuid() fills the id on the database side when an insert leaves it out.
        builder.Property(e => e.Id)
            .HasDefaultValueSql("gen_random_uuid()")
            .HasColumnName("id");
        builder.Property(e => e.RestaurantId).HasColumnName("restaurant_id");
        // The geography type makes PostGIS treat coordinates as points on the earth's surface, so
        // distance and containment checks on this column work in metres on the spheroid and not in
        // planar units.
        builder.Property(e => e.Coordinates)
            .IsRequired()
            .HasColumnType("geography (polygon)")
            .HasColumnName("coordinates");
        builder.Property(e => e.DeliveryTime).HasColumnName("delivery_time");
        builder.Property(e => e.MinOrderSum).HasColumnName("min_order_sum");
        builder.Property(e => e.Price).HasColumnName("price");
        builder.Property(e => e.Center).HasColumnName("center");
        builder.Property(e => e.TimeFrom).HasColumnType("timestamp with time zone").HasColumnName("time_from");
        builder.Property(e => e.TimeTo).HasColumnType("timestamp with time zone").HasColumnName("time_to");
        builder.Property(e => e.Days).HasColumnName("days");
        builder.Property(e => e.CreatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("created_at");
        builder.Property(e => e.UpdatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("updated_at");
        // Zones carry a soft-delete flag defaulting to false. Rows are marked deleted here rather
        // than removed.
        builder.Property(e => e.IsDeleted).HasDefaultValue(false).HasColumnName("is_deleted");

        // ClientSetNull means EF Core nulls RestaurantId only on zones it is tracking when their
        // restaurant is deleted. The database constraint itself takes no action on delete.
        builder.HasOne(d => d.Restaurant).WithMany(p => p.Zones)
            .HasForeignKey(d => d.RestaurantId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("zone_restaurant_id_fk");

        builder.HasKey(e => e.Id).HasName("zone_pk");
    }
}
