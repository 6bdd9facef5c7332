/*
 * Maps Promo to promo, each row tied to a restaurant by an indexed foreign key and owning
 * schedules through promo_schedule. type_data and condition_data are jsonb columns filled by
 * System.Text.Json value converters, while exception_data is an owned type stored as JSON; the
 * rest are plain columns plus a soft-delete flag.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.Models.Promo.Common;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

public class PromoModelConfiguration : IEntityTypeConfiguration<Promo>
{
    public void Configure(EntityTypeBuilder<Promo> builder)
    {
        builder.ToTable("promo");

        builder.HasIndex(e => e.RestaurantId, "promo_restaurant_id_ix");

        builder.Property(e => e.Id)
            .HasDefaultValueSql("gen_random_uuid()")
            .HasColumnName("id");
        builder.Property(e => e.RestaurantId).HasColumnName("restaurant_id");
        builder.Property(e => e.DateFrom).HasColumnType("timestamp with time zone").HasColumnName("date_from");
        builder.Property(e => e.DateTo).HasColumnType("timestamp with time zone").HasColumnName("date_to");
        builder.Property(e => e.Type).HasColumnName("type");
        // Default serializer options write JSON keys as the C# property names and match them
        // case-sensitively on read, so renaming a PromoTypeData member leaves old rows with that
        // member at its default. EF does not call converters for null, so a null TypeData is
        // stored as SQL NULL. The explicit null argument is needed because expression trees cannot
        // use optional parameters, and the cast picks the options overload.
        builder.Property(e => e.TypeData).HasColumnType("jsonb").HasColumnName("type_data")
            .HasConversion(v => JsonSerializer.Serialize(v, (JsonSerializerOptions)null), v => JsonSerializer.Deserialize<PromoTypeData>(v, (JsonSerializerOptions)null));
        builder.Property(e => e.Distributing).HasColumnName("distributing");
        builder.Property(e => e.ConditionType).HasColumnName("condition_type");
        // Same converter pattern as type_data, reading back into PromoConditionData.
        builder.Property(e => e.ConditionData).HasColumnType("jsonb").HasColumnName("condition_data")
            .HasConversion(v => JsonSerializer.Serialize(v, (JsonSerializerOptions)null), v => JsonSerializer.Deserialize<PromoConditionData>(v, (JsonSerializerOptions)null));
        builder.Property(e => e.ExceptionType).HasColumnName("exception_type");
        // Unlike the two converted columns, ExceptionData is an owned JSON type, so EF can
        // translate queries into its members.
        builder.OwnsOne(e => e.ExceptionData, b => b.ToJson("exception_data"));
        builder.Property(e => e.IsDeleted).HasDefaultValue(false).HasColumnName("is_deleted");
        builder.Property(e => e.PeriodMode).HasColumnName("period_mode");
        builder.Property(e => e.ProductTypes).HasColumnName("product_types");

        builder.HasOne(d => d.Restaurant).WithMany(p => p.Promos)
            .HasForeignKey(d => d.RestaurantId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("promo_restaurant_id_fk");

        builder.HasKey(e => e.Id).HasName("promo_pk");
    }
}
