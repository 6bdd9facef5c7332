/*
 * Maps RestaurantImage to restaurant_image: a generated uuid key, an indexed restaurant_id foreign
 * key to Restaurant.RestaurantImages and a source column, with no timestamps or soft-delete flag.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

public class RestaurantImageModelConfiguration : IEntityTypeConfiguration<RestaurantImage>
{
    public void Configure(EntityTypeBuilder<RestaurantImage> builder)
    {
        builder.ToTable("restaurant_image");

        builder.HasIndex(e => e.RestaurantId, "restaurant_image_restaurant_id_ix");

        builder.Property(e => e.Id)
            .HasDefaultValueSql("gen_random_uuid()")
            .HasColumnName("id");
        builder.Property(e => e.RestaurantId).HasColumnName("restaurant_id");
        builder.Property(e => e.Source).HasColumnName("source");

        // Deleting a restaurant does not cascade to its images; EF only nulls restaurant_id on
        // images it has loaded.
        builder.HasOne(d => d.Restaurant).WithMany(p => p.RestaurantImages)
            .HasForeignKey(d => d.RestaurantId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("restaurant_image_restaurant_id_fk");

        builder.HasKey(e => e.Id).HasName("restaurant_image_pk");
    }
}
