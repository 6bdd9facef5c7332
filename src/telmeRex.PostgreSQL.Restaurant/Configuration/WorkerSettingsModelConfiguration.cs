/*
 * Maps the WorkerSettings entity onto the PostgreSQL "worker_settings" table with EF Core, setting
 * column names, database-side defaults and the primary key. It also seeds one row per named
 * background worker, so a migration inserts these schedule rows along with the table. Each seeded
 * row carries a name, a Period value and an enabled flag, and the run timestamps are left to their
 * column defaults.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Configuration;

public class WorkerSettingsModelConfiguration : IEntityTypeConfiguration<WorkerSettings>
{
    public void Configure(EntityTypeBuilder<WorkerSettings> builder)
    {
        // Snake_case table and column names are set explicitly here, so raw SQL against this table
        // must use these names and not the C# property names.
        builder.ToTable("worker_settings");

        // The database generates the id on insert. Seed rows still give explicit ids because EF
        // Core HasData needs key values to track seeded rows across migrations.
        builder.Property(e => e.Id).ValueGeneratedOnAdd().HasColumnName("id");
        builder.Property(e => e.Name).IsRequired().HasMaxLength(100).HasColumnName("name");
        builder.Property(e => e.Period).IsRequired().HasColumnName("period");
        // Both run timestamps are stored as timestamptz and default to now() on insert when no
        // value is supplied, so a new row's next run falls at its creation time.
        builder.Property(e => e.LastRunAt).ValueGeneratedOnAdd()
            .HasColumnType("timestamp with time zone")
            .HasColumnName("last_run_at")
            .HasDefaultValueSql("now()");
        builder.Property(e => e.NextRunAt).ValueGeneratedOnAdd()
            .HasColumnType("timestamp with time zone")
            .HasColumnName("next_run_at")
            .HasDefaultValueSql("now()");
        // EF Core sends false for a bool with a false default as "not set" and lets the column
        // default apply. Since that default is also false, the stored result is the same.
        builder.Property(e => e.IsEnabled)
            .HasDefaultValue(false)
            .HasColumnName("is_enabled");

        // Changing any seeded value below produces a migration that updates or deletes the
        // matching row by its Id. The ids run 1–8 and then 10–12, and new rows must avoid reusing
        // an existing one.
        builder.HasKey(e => e.Id).HasName("worker_settings_pk");
        
        // Seed
        builder.HasData(
            new WorkerSettings {
                Id = 1,
                Name = "ClearDraftOrdersWorker",
                Period = 60,
                IsEnabled = true
            },
            new WorkerSettings {
                Id = 2,
                Name = "ResendOrderWorker",
                Period = 5,
                IsEnabled = true
            },
            new WorkerSettings {
                Id = 3,
                Name = "CancelOutdatedMenuOrdersWorker",
                Period = 10,
                IsEnabled = true
            },
            new WorkerSettings {
                Id = 4,
                Name = "CancelOutdatedZoneOrdersWorker",
                Period = 15,
                IsEnabled = true
            },
            new WorkerSettings {
                Id = 5,
                Name = "AveragePriceWorker",
                Period = 60 * 60 * 24,
                IsEnabled = true
            },
            new WorkerSettings {
                Id = 6,
                Name = "AverageRatingWorker",
                Period = 60 * 60 * 24,
                IsEnabled = true
            },
            new WorkerSettings {
                Id = 7,
                Name = "MenuSyncWorker",
                Period = 180,
                IsEnabled = true
            },
            new WorkerSettings {
                Id = 8,
                Name = "StopListSyncWorker",
                Period = 180,
                IsEnabled = true
            },
            new WorkerSettings {
                Id = 10,
                Name = "ZoneSyncWorker",
                Period = 180,
                IsEnabled = true
            },
            new WorkerSettings {
                Id = 11,
                Name = "CheckStuckOrdersWorker",
                Period = 10,
                IsEnabled = true
            },
            new WorkerSettings {
                Id = 12,
                Name = "SendOrdersWorker",
                Period = 1,
                IsEnabled = true
            }
        );
    }
}
