/*
 * Maps PromoSchedule to promo_schedule, rows attached to a promo through an indexed promo_id
 * foreign key, each holding days, a time_from to time_to window and a soft-delete flag.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

public class PromoScheduleModelConfiguration : IEntityTypeConfiguration<PromoSchedule>
{
    public void Configure(EntityTypeBuilder<PromoSchedule> builder)
    {
        builder.ToTable("promo_schedule");

        builder.HasIndex(e => e.PromoId, "promo_schedule_promo_id_ix");

        builder.Property(e => e.Id)
            .HasDefaultValueSql("gen_random_uuid()")
            .HasColumnName("id");
        builder.Property(e => e.PromoId).HasColumnName("promo_id");
        builder.Property(e => e.Days).HasColumnName("days");
        // The time columns take their types from the property types by convention, unlike the
        // timestamp columns elsewhere that set timestamp with time zone explicitly.
        builder.Property(e => e.TimeFrom).HasColumnName("time_from");
        builder.Property(e => e.TimeTo).HasColumnName("time_to");
        builder.Property(e => e.IsDeleted).HasDefaultValue(false).HasColumnName("is_deleted");

        // Promo.PromoSchedules is the inverse collection; deleting a promo cascades nothing to its
        // schedules.
        builder.HasOne(d => d.Promo).WithMany(p => p.PromoSchedules)
            .HasForeignKey(d => d.PromoId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("promo_schedule_promo_id_fk");

        builder.HasKey(e => e.Id).HasName("promo_schedule_pk");
    }
}
