/*
 * Gives the test collection one PostgreSQL database. The fixture drops and recreates it from
 * TELMEREX_CONNECTION_STRING and applies EF migrations before any test runs. It then hands out new
 * contexts configured for NetTopologySuite geometry, plus a DbFactory/UnitOfWork pair built over
 * them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Npgsql;
using telmeRex.PostgreSQL.Restaurant.Context;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Repositories;

namespace telmeRex.PostgreSQL.Restaurant.Tests;

/// <summary>
/// Test classes marked with this collection share one DbFixture instance, and xUnit runs them one
/// after another rather than in parallel.
/// </summary>
[CollectionDefinition(Name)]
public class DbCollection : ICollectionFixture<DbFixture>
{
    public const string Name = "PostgreSQL";
}

/// <summary>A fresh database, migrated once per run, from TELMEREX_CONNECTION_STRING.</summary>
public class DbFixture
{
    /// <summary>
    /// Image settings with a fixed UrlPath; the dish tests see it prefixed to image file names in
    /// listings.
    /// </summary>
    public static readonly IOptions<ImageSettings> Images = Options.Create(new ImageSettings { UrlPath = "https://img/" });

    public DbFixture()
    {
        // An empty suffix recreates the database named in the variable itself.
        ConnectionString = RecreateDatabase("");
        using var context = CreateContext();
        // Migrations are applied once, before any test gets a context.
        context.Database.Migrate();
    }

    public string ConnectionString { get; }

    public TelmeRexContext CreateContext() => CreateContext(ConnectionString);

    /// <summary>
    /// Each call builds new options and a new context; UseNetTopologySuite maps the geometry types
    /// used for zones and points.
    /// </summary>
    public static TelmeRexContext CreateContext(string connectionString) =>
        new(new DbContextOptionsBuilder<TelmeRexContext>()
            .UseNpgsql(connectionString, x => x.UseNetTopologySuite())
            .Options);

    /// <summary>A DbFactory and its UnitOfWork over one new context, as a host composes them.</summary>
    public (DbFactory Factory, UnitOfWork UnitOfWork) CreateUnitOfWork()
    {
        // The instance CreateContext method group is passed, so the factory makes contexts for the
        // fixture's database.
        var factory = new DbFactory(CreateContext);
        return (factory, new UnitOfWork(factory));
    }

    /// <summary>Drops and creates the database named in the variable, plus a suffix; returns its connection string.</summary>
    public static string RecreateDatabase(string suffix)
    {
        var builder = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("TELMEREX_CONNECTION_STRING")
            ?? throw new InvalidOperationException("TELMEREX_CONNECTION_STRING is not set: run scripts/test.sh"));
        // Connects to the postgres maintenance database, because PostgreSQL cannot drop the
        // database a session is connected to.
        var database = builder.Database + suffix;
        builder.Database = "postgres";
        using (var connection = new NpgsqlConnection(builder.ConnectionString))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            // WITH (FORCE) ends other sessions on the target so the drop does not fail; the name
            // is quoted as an identifier.
            command.CommandText = $"DROP DATABASE IF EXISTS \"{database}\" WITH (FORCE); CREATE DATABASE \"{database}\"";
            command.ExecuteNonQuery();
        }

        // Returns the same settings pointed at the recreated database.
        builder.Database = database;
        return builder.ConnectionString;
    }
}
