/*
 * Reads and updates WorkerSettings rows: a case-insensitive lookup by name, and a direct database
 * update of the last and next run times.
 */
using System.Threading.Tasks;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Context;
using Microsoft.EntityFrameworkCore;
using System.Threading;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

public class WorkerSettingsRepository : IWorkerSettingsRepository
{
    private readonly TelmeRexContext _context;

    public WorkerSettingsRepository(TelmeRexContext context)
    {
        _context = context;
    }

    public Task<WorkerSettings> GetWorkerSettingsAsync(string name, CancellationToken ct = default)
    {
        // Both sides are lowered, so "Sync" matches "sync". The result is null when no row
        // matches.
        return _context.WorkerSettings.FirstOrDefaultAsync(x => x.Name.ToLower() == name.ToLower(), ct);
    }

    public Task UpdateLastNextDatetimeAsync(int id, DateTime lastRunAt, DateTime nextRunAt, CancellationToken ct = default)
    {
        // ExecuteUpdateAsync sends one UPDATE to the database without loading the entity. It does
        // not wait for SaveChanges, and entities already tracked in the context are not refreshed.
        return _context.WorkerSettings
            .Where(x => x.Id == id)
            .ExecuteUpdateAsync(x => x
                .SetProperty(w => w.LastRunAt, lastRunAt)
                .SetProperty(w => w.NextRunAt, nextRunAt), ct);
    }
}
