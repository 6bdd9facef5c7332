/*
 * Maps OrderStatus to order_status as entries attached to an order through an indexed order_id
 * foreign key, each with a status, a message, a created_by column and a created_at default; no
 * updated_at or is_deleted column is mapped.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

public class OrderStatusModelConfiguration : IEntityTypeConfiguration<OrderStatus>
{
    public void Configure(EntityTypeBuilder<OrderStatus> builder)
    {
        builder.ToTable("order_status");

        builder.HasIndex(e => e.OrderId, "order_status_order_id_ix");

        builder.Property(e => e.Id)
            .HasDefaultValueSql("gen_random_uuid()")
            .HasColumnName("id");
        builder.Property(e => e.OrderId).HasColumnName("order_id");
        // This status column is separate from order.status; nothing in these mappings keeps the
        // two in step.
        builder.Property(e => e.Status).HasColumnName("status");
        builder.Property(e => e.Message).HasColumnName("message");
        builder.Property(e => e.CreatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("created_at");
        builder.Property(e => e.CreatedBy).HasColumnName("created_by");

        // Order.OrderStatuses is the inverse collection; deleting an order cascades nothing to
        // these rows.
        builder.HasOne(d => d.Order).WithMany(p => p.OrderStatuses)
            .HasForeignKey(d => d.OrderId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("order_status_order_id_fk");

        builder.HasKey(e => e.Id).HasName("order_status_pk");
    }
}
