/*
 * Maps Category to the category table, indexed by menu_id, with its schedule list stored in one
 * JSON column and a foreign key into the menu's Categories collection.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

public class CategoryModelConfiguration : IEntityTypeConfiguration<Category>
{
    public void Configure(EntityTypeBuilder<Category> builder)
    {
        builder.ToTable("category");

        builder.HasIndex(e => e.MenuId, "category_menu_id_ix");

        builder.Property(e => e.Id)
            .HasDefaultValueSql("gen_random_uuid()")
            .HasColumnName("id");
        builder.Property(e => e.MenuId).HasColumnName("menu_id");
        builder.Property(e => e.Title).HasColumnName("title");
        builder.Property(e => e.Code).HasColumnName("code");
        builder.Property(e => e.Sort).HasColumnName("sort");
        builder.Property(e => e.Description).HasColumnName("description");
        // OwnsMany with ToJson keeps the whole Schedule list in a single JSON column, so entries
        // have no table or key of their own and are saved with the category.
        builder.OwnsMany(e => e.Schedule, b => b.ToJson("schedule"));
        builder.Property(e => e.CreatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("created_at");
        builder.Property(e => e.UpdatedAt).HasColumnType("timestamp with time zone")
            .HasDefaultValueSql("now()").HasColumnName("updated_at");
        builder.Property(e => e.IsDeleted).HasDefaultValue(false).HasColumnName("is_deleted");

        // ClientSetNull leaves deletion to EF: deleting a menu triggers no cascade in the
        // database.
        builder.HasOne(d => d.Menu).WithMany(p => p.Categories)
            .HasForeignKey(d => d.MenuId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("category_menu_id_fk");

        builder.HasKey(e => e.Id).HasName("category_pk");
    }
}
