/*
 * Reads worker settings by name and records a worker's last and next run times by integer id.
 */
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface IWorkerSettingsRepository
{
    Task<WorkerSettings> GetWorkerSettingsAsync(string name, CancellationToken token = default);
    Task UpdateLastNextDatetimeAsync(int id, DateTime lastRunAt, DateTime nextRunAt, CancellationToken ct = default);
}
