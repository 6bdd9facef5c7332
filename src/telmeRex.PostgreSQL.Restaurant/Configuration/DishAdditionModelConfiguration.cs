/*
 * Maps DishAddition to the dish_addition table as a link between two Dish rows: DishId pairs with
 * Dish.DishAdditions and ParentDishId with Dish.Additions, and each key has its own index and
 * named foreign key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

public class DishAdditionModelConfiguration : IEntityTypeConfiguration<DishAddition>
{
    public void Configure(EntityTypeBuilder<DishAddition> builder)
    {
        builder.ToTable("dish_addition");

        builder.HasIndex(e => e.DishId, "dish_addition_dish_id_ix");
        builder.HasIndex(e => e.ParentDishId, "dish_addition_parent_dish_id_ix");

        // The database fills id through gen_random_uuid() when EF leaves it out of an insert,
        // which EF does while the key still holds its CLR default.
        builder.Property(e => e.Id)
            .HasDefaultValueSql("gen_random_uuid()")
            .HasColumnName("id");
        builder.Property(e => e.DishId).HasColumnName("dish_id");
        builder.Property(e => e.ParentDishId).HasColumnName("parent_dish_id");

        // ClientSetNull means EF cascades nothing; when a dish is deleted it only clears the key
        // on dependents it has loaded.
        builder.HasOne(d => d.Dish).WithMany(p => p.DishAdditions)
            .HasForeignKey(d => d.DishId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("dish_addition_dish_id_fk");

        builder.HasOne(d => d.ParentDish).WithMany(p => p.Additions)
            .HasForeignKey(d => d.ParentDishId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("dish_addition_parent_dish_id_fk");

        builder.HasKey(e => e.Id).HasName("dish_addition_pk");
    }
}
