/*
 * Maps OrderPosition to order_position, where each row links one Dish to one Order through
 * indexed, named foreign keys and stores its own count and price, with insert-time timestamps and
 * soft deletion.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

public class OrderPositionModelConfiguration : IEntityTypeConfiguration<OrderPosition>
{
    public void Configure(EntityTypeBuilder<OrderPosition> builder)
    {
        builder.ToTable("order_position");

        builder.HasIndex(e => e.DishId, "order_position_dish_id_ix");
        // The two indexes are separate and neither is unique, so this mapping lets an order hold
        // several rows for the same dish.
        builder.HasIndex(e => e.OrderId, "order_position_order_id_ix");

        builder.Property(e => e.Id)
            .HasDefaultValueSql("gen_random_uuid()")
            .HasColumnName("id");
        builder.Property(e => e.DishId).HasColumnName("dish_id");
        builder.Property(e => e.OrderId).HasColumnName("order_id");
        builder.Property(e => e.Count).HasColumnName("count");
        // price is a column of the position rather than read through Dish, so a position keeps the
        // price written to it even if the dish's price changes later.
        builder.Property(e => e.Price).HasColumnName("price");
        builder.Property(e => e.CreatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("created_at");
        builder.Property(e => e.UpdatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("updated_at");
        builder.Property(e => e.IsDeleted).HasDefaultValue(false).HasColumnName("is_deleted");

        builder.HasOne(d => d.Dish).WithMany(p => p.OrderPositions)
            .HasForeignKey(d => d.DishId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("order_position_dish_id_fk");

        // Order.OrderPositions is the inverse; neither link cascades, and EF only nulls keys on
        // loaded positions when a dish or order is deleted.
        builder.HasOne(d => d.Order).WithMany(p => p.OrderPositions)
            .HasForeignKey(d => d.OrderId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("order_position_order_id_fk");

        builder.HasKey(e => e.Id).HasName("order_position_pk");
    }
}
