/*
 * Maps Menu to menu, each row tied to a restaurant through an indexed restaurant_id foreign key,
 * with a date range, flags, an average price, insert-time timestamps and soft deletion.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

public class MenuModelConfiguration : IEntityTypeConfiguration<Menu>
{
    public void Configure(EntityTypeBuilder<Menu> builder)
    {
        builder.ToTable("menu");

        builder.HasIndex(e => e.RestaurantId, "menu_restaurant_id_ix");

        builder.Property(e => e.Id)
            .HasDefaultValueSql("gen_random_uuid()")
            .HasColumnName("id");
        builder.Property(e => e.RestaurantId).HasColumnName("restaurant_id");
        builder.Property(e => e.Title).HasColumnName("title");
        // avg_price is a plain stored column; this mapping neither computes nor defaults it.
        builder.Property(e => e.AvgPrice).HasColumnName("avg_price");
        builder.Property(e => e.IsActive).HasColumnName("is_active");
        builder.Property(e => e.IsSpecial).HasColumnName("is_special");
        // date_from and date_to have no database default, unlike created_at and updated_at, so an
        // insert stores exactly what the entity carries.
        builder.Property(e => e.DateFrom).HasColumnType("timestamp with time zone").HasColumnName("date_from");
        builder.Property(e => e.DateTo).HasColumnType("timestamp with time zone").HasColumnName("date_to");
        builder.Property(e => e.CreatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("created_at");
        builder.Property(e => e.UpdatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("updated_at");
        builder.Property(e => e.IsDeleted).HasDefaultValue(false).HasColumnName("is_deleted");

        // Restaurant.Menus is the inverse collection; ClientSetNull cascades nothing and clears
        // restaurant_id only on menus EF has loaded.
        builder.HasOne(d => d.Restaurant).WithMany(p => p.Menus)
            .HasForeignKey(d => d.RestaurantId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("menu_restaurant_id_fk");

        builder.HasKey(e => e.Id).HasName("menu_pk");
    }
}
