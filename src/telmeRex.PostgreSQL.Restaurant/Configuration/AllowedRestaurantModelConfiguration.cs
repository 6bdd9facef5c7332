/*
 * Maps AllowedRestaurant to the allowed_restaurant table with snake_case columns, an index on
 * restaurant_id, and a foreign key into the restaurant's AllowedRestaurants collection.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

public class AllowedRestaurantModelConfiguration : IEntityTypeConfiguration<AllowedRestaurant>
{
    public void Configure(EntityTypeBuilder<AllowedRestaurant> builder)
    {
        builder.ToTable("allowed_restaurant");

        builder.HasIndex(e => e.RestaurantId, "allowed_restaurant_restaurant_id_ix");

        // PostgreSQL's gen_random_uuid() fills the id on insert when EF leaves it at Guid.Empty.
        builder.Property(e => e.Id)
            .HasDefaultValueSql("gen_random_uuid()")
            .HasColumnName("id");
        builder.Property(e => e.OrganisationId).HasColumnName("organisation_id");
        builder.Property(e => e.RestaurantId).HasColumnName("restaurant_id");
        // now() fills updated_at only on insert, so updates must set it themselves.
        builder.Property(e => e.UpdatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("updated_at");
        builder.Property(e => e.IsDeleted).HasDefaultValue(false).HasColumnName("is_deleted");

        // ClientSetNull adds no database cascade; EF only nulls the key on tracked dependents when
        // their restaurant is deleted.
        builder.HasOne(d => d.Restaurant).WithMany(p => p.AllowedRestaurants)
            .HasForeignKey(d => d.RestaurantId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("allowed_restaurant_restaurant_id_fk");

        builder.HasKey(e => e.Id).HasName("allowed_restaurant_pk");
    }
}
