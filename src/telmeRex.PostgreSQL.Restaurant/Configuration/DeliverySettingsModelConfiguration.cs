/*
 * Maps DeliverySettings to delivery_settings: three settings objects in separate JSON columns,
 * four Has…Api flags, and a one-to-one link to its restaurant.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

public class DeliverySettingsModelConfiguration : IEntityTypeConfiguration<DeliverySettings>
{
    public void Configure(EntityTypeBuilder<DeliverySettings> builder)
    {
        builder.ToTable("delivery_settings");

        builder.HasIndex(e => e.RestaurantId, "delivery_settings_restaurant_id_ix");

        builder.Property(e => e.Id)
            .HasDefaultValueSql("gen_random_uuid()")
            .HasColumnName("id");
        builder.Property(e => e.RestaurantId).HasColumnName("restaurant_id");
        // Each owned settings object is serialised into its own JSON column, under the name given
        // here.
        builder.OwnsOne(e => e.ApiDeliverySettings, b => b.ToJson("api_delivery_settings"));
        builder.OwnsOne(e => e.TelegramBotDeliverySettings, b => b.ToJson("telegram_bot_delivery_settings"));
        builder.OwnsOne(e => e.EmailDeliverySettings, b => b.ToJson("email_delivery_settings"));
        builder.Property(e => e.HasZonesApi).HasColumnName("has_zones_api");
        builder.Property(e => e.HasMenuApi).HasColumnName("has_menu_api");
        builder.Property(e => e.HasStopListApi).HasColumnName("has_stop_list_api");
        builder.Property(e => e.HasSendOrderApi).HasColumnName("has_send_order_api");

        // HasForeignKey<DeliverySettings> puts the key on this side, so restaurant_id here points
        // at one restaurant whose DeliverySettings navigation returns this row.
        builder.HasOne(d => d.Restaurant).WithOne(p => p.DeliverySettings)
            .HasForeignKey<DeliverySettings>(d => d.RestaurantId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("delivery_settings_restaurant_id_fk");

        builder.HasKey(e => e.Id).HasName("delivery_settings_pk");
    }
}
