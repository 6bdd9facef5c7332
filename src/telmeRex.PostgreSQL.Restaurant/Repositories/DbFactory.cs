using telmeRex.PostgreSQL.Restaurant.Context;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

/// <summary>
/// Implements a factory pattern for <see cref="TelmeRexContext"/>. Retrieves a single instance of database
/// context for a duration of a request.
/// </summary>
public class DbFactory : IDisposable
{
    private Func<TelmeRexContext> _dbContextFactory;

    private bool _disposed;

    private TelmeRexContext _dbContext = default!;

    /// <summary>
    /// Initializes a new instance of the <see cref="DbFactory"/> class.
    /// </summary>
    /// <param name="dbContextFactory">
    /// A factory for the database context.
    /// </param>
    public DbFactory(Func<TelmeRexContext> dbContextFactory)
    {
        _dbContextFactory = dbContextFactory;
    }

    /// <summary>
    /// Gets the database context.
    /// </summary>
    public TelmeRexContext DbContext => _dbContext ?? (_dbContext = _dbContextFactory());

    /// <summary>
    /// Releases the unmanaged resources and dispose of the object.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _dbContext?.Dispose();
            }
        }

        _disposed = true;
    }

    /// <summary>
    /// Releases the unmanaged resources used by the object.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
