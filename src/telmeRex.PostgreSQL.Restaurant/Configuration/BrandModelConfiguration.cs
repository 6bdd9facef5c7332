/*
 * Maps Brand to the brand table: a database-generated id, title, created and updated timestamps,
 * and a soft-delete flag, keyed by brand_pk.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

public class BrandModelConfiguration : IEntityTypeConfiguration<Brand>
{
    public void Configure(EntityTypeBuilder<Brand> builder)
    {
        builder.ToTable("brand");

        builder.Property(e => e.Id)
            .HasDefaultValueSql("gen_random_uuid()")
            .HasColumnName("id");
        builder.Property(e => e.Title).HasColumnName("title");
        // Both timestamps default to now() at insert only, and only when the CLR value is left
        // unset.
        builder.Property(e => e.CreatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("created_at");
        builder.Property(e => e.UpdatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("updated_at");
        // The false default matches the CLR default, so inserts get false either way.
        builder.Property(e => e.IsDeleted).HasDefaultValue(false).HasColumnName("is_deleted");

        builder.HasKey(e => e.Id).HasName("brand_pk");
    }
}
