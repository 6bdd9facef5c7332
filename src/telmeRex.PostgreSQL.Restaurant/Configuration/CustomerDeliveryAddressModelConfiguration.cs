/*
 * Maps CustomerDeliveryAddress to customer_delivery_addresses, keeping the address as one JSON
 * document with its coordinates nested inside.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

public class CustomerDeliveryAddressModelConfiguration : IEntityTypeConfiguration<CustomerDeliveryAddress>
{
    public void Configure(EntityTypeBuilder<CustomerDeliveryAddress> builder)
    {
        builder.ToTable("customer_delivery_addresses");

        builder.Property(e => e.Id)
            .HasDefaultValueSql("gen_random_uuid()")
            .HasColumnName("id");
        builder.Property(e => e.CustomerId).HasColumnName("customer_id");
        builder.OwnsOne(e => e.Address, b =>
        {
            b.ToJson("address");
            // Coordinates is owned inside the address, so it is written as a nested JSON object
            // rather than as columns of its own.
            b.OwnsOne(a => a.Coordinates);
        });
        builder.Property(e => e.IsDeleted).HasDefaultValue(false).HasColumnName("is_deleted");

        builder.HasKey(e => e.Id).HasName("customer_delivery_addresses_pk");
    }
}
