/*
 * Commits every pending change in the DbContext that DbFactory supplies, using one
 * SaveChangesAsync call. Repositories can stage edits first and write them together; the result is
 * the number of entries saved.
 */
using telmeRex.PostgreSQL.Restaurant.Contracts;
using System.Threading.Tasks;
using System.Threading;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

public class UnitOfWork : IUnitOfWork
{
    private DbFactory _dbFactory;

    public UnitOfWork(DbFactory dbFactory)
    {
        _dbFactory = dbFactory;
    }

    public Task<int> CommitAsync(CancellationToken cancellationToken = default)
    {
        return _dbFactory.DbContext.SaveChangesAsync(cancellationToken);
    }
}
