/*
 * Maps Rating to rating, where each row points both at a restaurant and at an order through
 * separately indexed foreign keys and stores a user_id and a value with insert-time timestamps.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

public class RatingModelConfiguration : IEntityTypeConfiguration<Rating>
{
    public void Configure(EntityTypeBuilder<Rating> builder)
    {
        builder.ToTable("rating");

        builder.HasIndex(e => e.RestaurantId, "rating_restaurant_id_ix");
        // Neither index is unique, and none covers user_id, so this mapping does not limit ratings
        // per order or per user.
        builder.HasIndex(e => e.OrderId, "rating_order_id_ix");

        builder.Property(e => e.Id)
            .HasDefaultValueSql("gen_random_uuid()")
            .HasColumnName("id");
        builder.Property(e => e.RestaurantId).HasColumnName("restaurant_id");
        builder.Property(e => e.OrderId).HasColumnName("order_id");
        // user_id is a plain column with no relationship configured here.
        builder.Property(e => e.UserId).HasColumnName("user_id");
        builder.Property(e => e.Value).HasColumnName("value");
        builder.Property(e => e.CreatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("created_at");
        builder.Property(e => e.UpdatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("updated_at");

        // Restaurant.Ratings and Order.Ratings are the inverses; neither delete cascades, and EF
        // only clears keys on ratings it has loaded.
        builder.HasOne(d => d.Restaurant).WithMany(p => p.Ratings)
            .HasForeignKey(d => d.RestaurantId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("rating_restaurant_id_fk");

        builder.HasOne(d => d.Order).WithMany(p => p.Ratings)
            .HasForeignKey(d => d.OrderId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("rating_order_id_fk");

        builder.HasKey(e => e.Id).HasName("rating_pk");
    }
}
