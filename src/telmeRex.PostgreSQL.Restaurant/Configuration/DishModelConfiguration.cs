/*
 * Maps Dish to the dish table with a database-generated uuid key, plain columns, insert-time
 * timestamps and a soft-delete flag; Dish is the principal that the dish_addition, dish_category,
 * dish_param and order_position mappings attach to.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

public class DishModelConfiguration : IEntityTypeConfiguration<Dish>
{
    public void Configure(EntityTypeBuilder<Dish> builder)
    {
        builder.ToTable("dish");

        builder.Property(e => e.Id)
            .HasDefaultValueSql("gen_random_uuid()")
            .HasColumnName("id");
        builder.Property(e => e.Title).HasColumnName("title");
        builder.Property(e => e.Description).HasColumnName("description");
        builder.Property(e => e.Code).HasColumnName("code");
        builder.Property(e => e.Price).HasColumnName("price");
        builder.Property(e => e.Image).HasColumnName("image");
        builder.Property(e => e.IsAddition).HasColumnName("is_addition");
        builder.Property(e => e.IsHidden).HasColumnName("is_hidden");
        // created_at and updated_at are timestamp with time zone, so they store absolute instants;
        // they default to now() only when EF leaves them out of an insert.
        builder.Property(e => e.CreatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("created_at");
        builder.Property(e => e.UpdatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("updated_at");
        builder.Property(e => e.IsDeleted).HasDefaultValue(false).HasColumnName("is_deleted");

        builder.HasKey(e => e.Id).HasName("dish_pk");
    }
}
