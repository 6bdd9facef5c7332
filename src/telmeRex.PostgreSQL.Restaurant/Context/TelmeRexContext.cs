/*
 * Defines the Entity Framework Core model and session for the restaurant database on PostgreSQL
 * with PostGIS. Every instance gets one shared interceptor and no-tracking queries. A local Npgsql
 * connection is used only when no options were supplied. Entity mappings come from configuration
 * classes in this assembly. When the provider is not Npgsql, integer-array and enum-list
 * properties are converted through a private wrapper struct.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using telmeRex.Models.Promo.Common;
using telmeRex.PostgreSQL.Restaurant.Interceptors;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Context;

public class TelmeRexContext : DbContext
{
    /// <summary>
    /// Created once and shared by every context instance; OnConfiguring registers it on each one.
    /// </summary>
    private static readonly SkipLockedInterceptor SkipLockedInterceptorInstance = new SkipLockedInterceptor();

    /// <summary>
    /// The store-side type for array conversions under providers other than Npgsql; the reverse
    /// conversion reads Values.
    /// </summary>
    private struct ArrayWrapper(int[] values)
    {
        public int[] Values { get; } = values;
    }

    public TelmeRexContext()
    {
    }

    public TelmeRexContext(DbContextOptions<TelmeRexContext> options)
        : base(options)
    {
    }

    public virtual DbSet<Brand> Brand { get; set; }
    public virtual DbSet<Category> Category { get; set; }
    public virtual DbSet<Dish> Dish { get; set; }
    public virtual DbSet<DishCategory> DishCategory { get; set; }
    public virtual DbSet<DishParam> DishParam { get; set; }
    public virtual DbSet<DishAddition> DishAddition { get; set; }
    public virtual DbSet<Menu> Menu { get; set; }
    public virtual DbSet<Order> Order { get; set; }
    public virtual DbSet<OrderPosition> OrderPosition { get; set; }
    public virtual DbSet<OrderStatus> OrderStatus { get; set; }
    public virtual DbSet<Models.Restaurant> Restaurant { get; set; }
    public virtual DbSet<AllowedRestaurant> AllowedRestaurant { get; set; }
    public virtual DbSet<Manager> Manager { get; set; }
    public virtual DbSet<Zone> Zone { get; set; }

    public virtual DbSet<RestaurantManager> RestaurantManager { get; set; }
    public virtual DbSet<RestaurantImage> RestaurantImage { get; set; }
    public virtual DbSet<Rating> Rating { get; set; }

    public virtual DbSet<RestaurantSchedule> RestaurantSchedule { get; set; }

    public virtual DbSet<Promo> Promo { get; set; }
    public virtual DbSet<PromoSchedule> PromoSchedule { get; set; }

    public virtual DbSet<CustomerDeliveryAddress> CustomerDeliveryAddresses { get; set; }
    public virtual DbSet<WorkerSettings> WorkerSettings { get; set; }
    public virtual DbSet<DeliverySettings> DeliverySettings { get; set; }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // These two settings come before the IsConfigured check, so they apply even when options
        // were passed in. With no-tracking, queried entities are not change-tracked, so updates
        // must attach them explicitly.
        optionsBuilder.AddInterceptors(SkipLockedInterceptorInstance);
        optionsBuilder.UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking);

        if (!optionsBuilder.IsConfigured)
        {
            // Used only when the options carry no provider; the NetTopologySuite plugin maps
            // spatial types.
            optionsBuilder.UseNpgsql(
                "Host=localhost;Port=5432;Database=telmerex_delivery;Username=username;Password=password",
                x => x.UseNetTopologySuite());
        }
    }

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        // Without these conventions, nullable annotations no longer make reference properties and
        // navigations required, so required-ness must be set in the configuration classes.
        configurationBuilder.Conventions.Remove(typeof(NonNullableReferencePropertyConvention));
        configurationBuilder.Conventions.Remove(typeof(NonNullableNavigationConvention));
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.HasPostgresExtension("postgis");

        // Picks up every IEntityTypeConfiguration class in this assembly.
        modelBuilder.ApplyConfigurationsFromAssembly(System.Reflection.Assembly.GetExecutingAssembly());

        // Npgsql maps int[] to PostgreSQL arrays directly, so these conversions are added only for
        // other providers.
        if (!Database.IsNpgsql())
        {
            modelBuilder.Entity<Models.Zone>()
                .Property(e => e.Days)
                .HasConversion(
                    x => new ArrayWrapper(x),
                    x => x.Values);

            modelBuilder.Entity<Models.Restaurant>()
                .Property(e => e.Kitchens)
                .HasConversion(
                    x => new ArrayWrapper(x),
                    x => x.Values);

            modelBuilder.Entity<RestaurantSchedule>()
                .Property(e => e.Days)
                .HasConversion(
                    x => new ArrayWrapper(x),
                    x => x.Values);

            modelBuilder.Entity<PromoSchedule>()
                .Property(e => e.Days)
                .HasConversion(
                    x => new ArrayWrapper(x),
                    x => x.Values);

            // Enum values are cast to ints and back. For example, a list holding ProductType value
            // 2 is stored as a wrapper with Values [2] and read back as a one-item List.
            modelBuilder.Entity<Promo>()
                .Property(e => e.ProductTypes)
                .HasConversion(
                    x => new ArrayWrapper(x.Select(v => (int)v).ToArray()),
                    x => x.Values.Select(v => (ProductType)v).ToList());
        }
    }
}
