/*
 * Maps Manager to the manager table with a generated uuid key, account and name columns, an
 * updated_at timestamp defaulted on insert and a soft-delete flag; no created_at column is mapped,
 * and managers reach restaurants through the restaurant_manager mapping.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

public class ManagerModelConfiguration : IEntityTypeConfiguration<Manager>
{
    public void Configure(EntityTypeBuilder<Manager> builder)
    {
        builder.ToTable("manager");

        builder.Property(e => e.Id)
            .HasDefaultValueSql("gen_random_uuid()")
            .HasColumnName("id");
        // user_id is a separate column from the generated id; no index or relationship is
        // configured for it here.
        builder.Property(e => e.UserId).HasColumnName("user_id");
        builder.Property(e => e.Username).HasColumnName("username");
        builder.Property(e => e.Password).HasColumnName("password");
        builder.Property(e => e.FirstName).HasColumnName("first_name");
        builder.Property(e => e.LastName).HasColumnName("last_name");
        builder.Property(e => e.Role).HasColumnName("role");
        builder.Property(e => e.UpdatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("updated_at");
        builder.Property(e => e.IsDeleted).HasDefaultValue(false).HasColumnName("is_deleted");

        builder.HasKey(e => e.Id).HasName("manager_pk");
    }
}
