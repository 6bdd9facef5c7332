/*
 * Maps RestaurantManager to restaurant_manager, which links a manager to a restaurant and to a
 * brand, each through an indexed, named foreign key, with insert-time timestamps and soft
 * deletion. With Manager.RestaurantManagers and Restaurant.RestaurantManagers as inverses, it
 * serves as the join between managers and restaurants.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

public class RestaurantManagerModelConfiguration : IEntityTypeConfiguration<RestaurantManager>
{
    public void Configure(EntityTypeBuilder<RestaurantManager> builder)
    {
        builder.ToTable("restaurant_manager");

        builder.HasIndex(e => e.ManagerId, "restaurant_manager_manager_id_ix");
        builder.HasIndex(e => e.RestaurantId, "restaurant_manager_restaurant_id_ix");
        // The three indexes cover one column each and none is unique, so this mapping allows the
        // same manager and restaurant pair to be stored more than once.
        builder.HasIndex(e => e.BrandId, "restaurant_manager_brand_id_ix");

        builder.Property(e => e.Id)
            .HasDefaultValueSql("gen_random_uuid()")
            .HasColumnName("id");
        builder.Property(e => e.ManagerId).HasColumnName("manager_id");
        builder.Property(e => e.RestaurantId).HasColumnName("restaurant_id");
        // brand_id is stored beside restaurant_id; this mapping does not check that the restaurant
        // belongs to that brand.
        builder.Property(e => e.BrandId).HasColumnName("brand_id");
        builder.Property(e => e.CreatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("created_at");
        builder.Property(e => e.UpdatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("updated_at");
        builder.Property(e => e.IsDeleted).HasDefaultValue(false).HasColumnName("is_deleted");

        builder.HasOne(d => d.Manager).WithMany(p => p.RestaurantManagers)
            .HasForeignKey(d => d.ManagerId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("restaurant_manager_manager_id_fk");

        builder.HasOne(d => d.Restaurant).WithMany(p => p.RestaurantManagers)
            .HasForeignKey(d => d.RestaurantId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("restaurant_manager_restaurant_id_fk");

        // WithMany() with no argument gives Brand no collection back to these rows, so queries
        // reach them from this side or by filtering on BrandId.
        builder.HasOne(d => d.Brand).WithMany()
            .HasForeignKey(d => d.BrandId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("restaurant_manager_brand_id_fk");

        builder.HasKey(e => e.Id).HasName("restaurant_manager_pk");
    }
}
