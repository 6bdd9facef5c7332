/*
 * Checks the migrations and the worker-settings repository. The first test migrates a database of
 * its own and counts its user tables, the two named functions and the enabled worker rows. It then
 * migrates down to InitialDatabase and expects none of those tables or functions to remain. The
 * second test looks up a worker by name in mixed case and checks that stored run times are read
 * back.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using telmeRex.PostgreSQL.Restaurant.Context;
using telmeRex.PostgreSQL.Restaurant.Repositories;

namespace telmeRex.PostgreSQL.Restaurant.Tests;

[Collection(DbCollection.Name)]
public class SchemaTests(DbFixture fixture)
{
    /// <summary>
    /// These two tables are left out, so the count covers only the tables the migrations create and
    /// drop.
    /// </summary>
    private const string Tables =
        "information_schema.tables WHERE table_schema = 'public' AND table_type = 'BASE TABLE' " +
        "AND table_name NOT IN ('spatial_ref_sys', '__EFMigrationsHistory')";

    private const string Functions = "pg_proc WHERE proname IN ('get_stuck_orders', 'get_commit_orders')";

    [Fact]
    public async Task MigrateBuildsTheSchemaWithSeedAndDownUndoesIt()
    {
        // Uses a separately recreated database under the _schema suffix, so migrating down leaves
        // the shared fixture database alone.
        await using var context = DbFixture.CreateContext(DbFixture.RecreateDatabase("_schema"));

        await context.Database.MigrateAsync();

        Assert.Equal(23, await CountAsync(context, Tables));
        Assert.Equal(2, await CountAsync(context, Functions));
        Assert.Equal(11, await context.WorkerSettings.CountAsync(x => x.IsEnabled));

        await context.GetService<IMigrator>().MigrateAsync(Migration.InitialDatabase);

        Assert.Equal(0, await CountAsync(context, Tables));
        Assert.Equal(0, await CountAsync(context, Functions));
    }

    [Fact]
    public async Task WorkerSettingsAreFoundInAnyCaseAndKeepTheirRunTimes()
    {
        await using var context = fixture.CreateContext();
        var repository = new WorkerSettingsRepository(context);
        var lastRunAt = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);

        var settings = await repository.GetWorkerSettingsAsync("zonesyncWORKER");
        // The next run is set to the last run plus the worker's period in seconds. The expected
        // value below shows that this period is 180.
        await repository.UpdateLastNextDatetimeAsync(settings.Id, lastRunAt, lastRunAt.AddSeconds(settings.Period));

        var updated = await repository.GetWorkerSettingsAsync("ZoneSyncWorker");
        Assert.Equal(10, updated.Id);
        Assert.Equal(lastRunAt, updated.LastRunAt);
        Assert.Equal(lastRunAt.AddSeconds(180), updated.NextRunAt);
    }

    /// <summary>
    /// EF Core maps a scalar SqlQueryRaw result from a column named Value, hence the alias. The
    /// cast makes count return int rather than bigint.
    /// </summary>
    private static Task<int> CountAsync(TelmeRexContext context, string from) =>
        context.Database.SqlQueryRaw<int>($"SELECT count(*)::int AS \"Value\" FROM {from}").SingleAsync();
}
