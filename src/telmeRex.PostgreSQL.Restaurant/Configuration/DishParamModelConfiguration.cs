/*
 * Maps DishParam to dish_param as param and value pairs attached to a dish through an indexed,
 * named dish_id foreign key, with a generated key and insert-time timestamps; no is_deleted column
 * is mapped.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

public class DishParamModelConfiguration : IEntityTypeConfiguration<DishParam>
{
    public void Configure(EntityTypeBuilder<DishParam> builder)
    {
        builder.ToTable("dish_param");

        builder.HasIndex(e => e.DishId, "dish_param_dish_id_ix");

        builder.Property(e => e.Id)
            .HasDefaultValueSql("gen_random_uuid()")
            .HasColumnName("id");
        builder.Property(e => e.DishId).HasColumnName("dish_id");
        builder.Property(e => e.Param).HasColumnName("param");
        builder.Property(e => e.Value).HasColumnName("value");
        builder.Property(e => e.CreatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("created_at");
        builder.Property(e => e.UpdatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("updated_at");

        // Dish.DishParams is the inverse collection; ClientSetNull cascades nothing, and EF only
        // clears dish_id on params it has loaded when their dish is deleted.
        builder.HasOne(d => d.Dish).WithMany(p => p.DishParams)
            .HasForeignKey(d => d.DishId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("dish_param_dish_id_fk");

        builder.HasKey(e => e.Id).HasName("dish_param_pk");
    }
}
