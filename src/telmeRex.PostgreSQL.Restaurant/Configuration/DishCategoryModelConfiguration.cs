/*
 * Maps DishCategory to dish_category as a link between a Dish and a Category, with an index and
 * named foreign key on each side, a generated uuid key, insert-time timestamps and a soft-delete
 * flag.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

public class DishCategoryModelConfiguration : IEntityTypeConfiguration<DishCategory>
{
    public void Configure(EntityTypeBuilder<DishCategory> builder)
    {
        builder.ToTable("dish_category");

        builder.HasIndex(e => e.DishId, "dish_category_dish_id_ix");
        builder.HasIndex(e => e.CategoryId, "dish_category_category_id_ix");

        builder.Property(e => e.Id)
            .HasDefaultValueSql("gen_random_uuid()")
            .HasColumnName("id");
        builder.Property(e => e.DishId).HasColumnName("dish_id");
        builder.Property(e => e.CategoryId).HasColumnName("category_id");
        // now() applies only when a row is inserted without a value; this mapping alone does not
        // refresh updated_at on later updates.
        builder.Property(e => e.CreatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("created_at");
        builder.Property(e => e.UpdatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("updated_at");
        // False is both the CLR default and the database default, so a new row reads is_deleted
        // false whether or not EF sends the value.
        builder.Property(e => e.IsDeleted).HasDefaultValue(false).HasColumnName("is_deleted");

        // Neither link cascades deletes; EF only sets dish_id or category_id to null on link rows
        // it has loaded when their dish or category is deleted.
        builder.HasOne(d => d.Dish).WithMany(p => p.DishCategories)
            .HasForeignKey(d => d.DishId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("dish_category_dish_id_fk");

        builder.HasOne(d => d.Category).WithMany(p => p.DishCategories)
            .HasForeignKey(d => d.CategoryId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("dish_category_category_id_fk");

        builder.HasKey(e => e.Id).HasName("dish_category_pk");
    }
}
