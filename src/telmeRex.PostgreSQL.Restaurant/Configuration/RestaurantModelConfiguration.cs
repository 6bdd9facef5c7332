/*
 * Maps Restaurant to restaurant, the principal that menus, orders, promos, ratings, images,
 * schedules and manager links point to, while each restaurant points at a brand through an indexed
 * brand_id. It mixes plain columns, a PostGIS point and two owned types stored as JSON documents
 * in the row, with database defaults for id, timestamps and is_deleted.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

/// <summary>
/// Models.Restaurant is written out because inside telmeRex.PostgreSQL.Restaurant the bare name
/// Restaurant resolves to that namespace, not to the entity class.
/// </summary>
public class RestaurantModelConfiguration : IEntityTypeConfiguration<Models.Restaurant>
{
    public void Configure(EntityTypeBuilder<Models.Restaurant> builder)
    {
        builder.ToTable("restaurant");

        builder.HasIndex(e => e.BrandId, "restaurant_brand_id_ix");

        builder.Property(e => e.Id)
            .HasDefaultValueSql("gen_random_uuid()")
            .HasColumnName("id");
        builder.Property(e => e.BrandId).HasColumnName("brand_id");
        builder.Property(e => e.Title).HasColumnName("title");
        builder.Property(e => e.Address).HasColumnName("address");
        // lat and lng are separate columns alongside the take_away_point geography; this mapping
        // does not tie them together, so each is written on its own.
        builder.Property(e => e.Lat).HasColumnName("lat");
        builder.Property(e => e.Lng).HasColumnName("lng");
        builder.Property(e => e.TakeAwayPoint).HasColumnType("geography (point)").HasColumnName("take_away_point");
        // TakeAwaySettings and Settings are owned types saved as JSON documents in their own
        // columns of the restaurant row, so changing them updates this row, not another table.
        builder.OwnsOne(e => e.TakeAwaySettings, b => b.ToJson("take_away_settings"));
        builder.Property(e => e.HasDelivery).HasColumnName("has_delivery");
        builder.Property(e => e.HasTakeAway).HasColumnName("has_take_away");
        builder.Property(e => e.HasDiscount).HasColumnName("has_discount");
        builder.Property(e => e.HasGift).HasColumnName("has_gift");
        builder.Property(e => e.Kitchens).HasColumnName("kitchens");
        builder.Property(e => e.IsActive).HasColumnName("is_active");
        // avg_rating and avg_price are stored columns that this mapping neither computes nor
        // defaults.
        builder.Property(e => e.AvgRating).HasColumnName("avg_rating");
        builder.Property(e => e.AvgPrice).HasColumnName("avg_price");
        builder.OwnsOne(e => e.Settings, b => b.ToJson("settings"));
        builder.Property(e => e.Logo).HasColumnName("logo");
        builder.Property(e => e.Background).HasColumnName("background");
        builder.Property(e => e.CreatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("created_at");
        builder.Property(e => e.UpdatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("updated_at");
        builder.Property(e => e.IsDeleted).HasDefaultValue(false).HasColumnName("is_deleted");
        builder.Property(e => e.TimeZone).HasColumnName("time_zone");

        // Brand.Restaurants is the inverse; deleting a brand cascades nothing, and EF only clears
        // brand_id on restaurants it has loaded.
        builder.HasOne(d => d.Brand).WithMany(p => p.Restaurants)
            .HasForeignKey(d => d.BrandId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("restaurant_brand_id_fk");

        builder.HasKey(e => e.Id).HasName("restaurant_pk");
    }
}
