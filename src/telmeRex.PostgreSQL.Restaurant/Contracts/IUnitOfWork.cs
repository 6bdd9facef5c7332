/*
 * Declares one commit operation that returns an int and accepts an optional cancellation token.
 */
namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface IUnitOfWork
{
    Task<int> CommitAsync(CancellationToken cancellationToken = default);
}
