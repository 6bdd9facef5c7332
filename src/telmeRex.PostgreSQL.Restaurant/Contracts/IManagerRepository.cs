/*
 * Declares asynchronous manager operations: creating and updating from admin models, existence
 * checks by username, lookup by id, deletion reporting a boolean, and filtered paged listing of
 * DTOs.
 */
using telmeRex.Models.Manager.Admin;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface IManagerRepository
{
    Task<Manager> CreateManagerAsync(AdminManagerCreateModel model);
    Task<bool> IsManagerExistAsync(Guid userId, string username);
    Task<bool> IsManagerExistAsync(string username);
    /// <summary>
    /// The nullable result lets callers tell a missing manager from a found one.
    /// </summary>
    Task<Manager?> GetManagerAsync(Guid id, bool tracking);
    Task<Manager> UpdateManagerAsync(Manager existedManager, AdminManagerUpdateModel model);
    Task<bool> DeleteManagerAsync(Manager manager);
    Task<PagedList<AdminManagerDto>> GetManagersAsync(AdminManagerPageFilter filter);
}
