/*
 * Maps RestaurantSchedule to restaurant_schedule, rows attached to a restaurant by an indexed
 * restaurant_id foreign key, each combining a date_from to date_to range with days, a time_from to
 * time_to window and a soft-delete flag.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

public class RestaurantScheduleModelConfiguration : IEntityTypeConfiguration<RestaurantSchedule>
{
    public void Configure(EntityTypeBuilder<RestaurantSchedule> builder)
    {
        builder.ToTable("restaurant_schedule");

        builder.HasIndex(e => e.RestaurantId, "restaurant_schedule_restaurant_id_ix");

        builder.Property(e => e.Id)
            .HasDefaultValueSql("gen_random_uuid()")
            .HasColumnName("id");
        builder.Property(e => e.RestaurantId).HasColumnName("restaurant_id");
        // The date range uses timestamp with time zone, while the time columns take their types
        // from the properties by convention; Restaurant maps a separate time_zone column, and
        // nothing here converts between them.
        builder.Property(e => e.DateFrom).HasColumnType("timestamp with time zone").HasColumnName("date_from");
        builder.Property(e => e.DateTo).HasColumnType("timestamp with time zone").HasColumnName("date_to");
        builder.Property(e => e.Days).HasColumnName("days");
        builder.Property(e => e.TimeFrom).HasColumnName("time_from");
        builder.Property(e => e.TimeTo).HasColumnName("time_to");
        builder.Property(e => e.IsDeleted).HasDefaultValue(false).HasColumnName("is_deleted");

        // Restaurant.RestaurantSchedules is the inverse; deleting a restaurant cascades nothing to
        // its schedules.
        builder.HasOne(d => d.Restaurant).WithMany(p => p.RestaurantSchedules)
            .HasForeignKey(d => d.RestaurantId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("restaurant_schedule_restaurant_id_fk");

        builder.HasKey(e => e.Id).HasName("restaurant_schedule_pk");
    }
}
