/*
 * Stores and reads restaurant managers through an EF Core context. Create and update look up the
 * brand of each requested restaurant and keep one restaurant-manager link per restaurant, carrying
 * that brand id. Deletes are soft: the manager and its links get IsDeleted and one shared UTC
 * timestamp, saved in one SaveChanges call. Update and delete change the given entity in place and
 * only save, so they rely on it being tracked by this context with its links loaded, as
 * GetManagerAsync with tracking true gives. The list query keeps non-deleted managers, filters by
 * brand and restaurant, and pages a DTO projection.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using telmeRex.Models.Manager.Admin;
using telmeRex.PostgreSQL.Restaurant.Context;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

public class ManagerRepository : IManagerRepository
{
    private readonly TelmeRexContext _context;

    public ManagerRepository(TelmeRexContext context)
    {
        _context = context;
    }

    public async Task<Manager?> CreateManagerAsync(AdminManagerCreateModel model)
    {
        // Restaurant ids not found in the table get a null BrandId from GetValueOrDefault, because
        // the value is cast to Guid? rather than defaulting to Guid.Empty.
        var brandIds = await _context.Restaurant.Where(x => model.Restaurants.Contains(x.Id)).ToDictionaryAsync(x => x.Id, x => (Guid?)x.BrandId);
        var dbModel = new Manager
        {
            UserId = model.UserId,
            Username = model.Username,
            Password = Hasher.Create(model.Password),
            FirstName = model.FirstName,
            LastName = model.LastName,
            Role = Role.Manager,
            RestaurantManagers =
                model.Restaurants.Select(x => new RestaurantManager { RestaurantId = x, BrandId = brandIds.GetValueOrDefault(x) }).ToHashSet()
        };

        await _context.AddAsync(dbModel);
        await _context.SaveChangesAsync();

        return dbModel;
    }

    public async Task<bool> IsManagerExistAsync(Guid userId, string username)
    {
        // Either a matching user id or a matching username counts, so both must be free for this
        // to return false.
        return await _context.Manager.AnyAsync(x => (x.UserId == userId || x.Username == username) && !x.IsDeleted);
    }

    public async Task<bool> IsManagerExistAsync(string username)
    {
        return await _context.Manager.AnyAsync(x => x.Username == username && !x.IsDeleted);
    }

    public async Task<Manager?> GetManagerAsync(Guid id, bool tracking)
    {
        var query = _context.Manager
            .Include(x => x.RestaurantManagers)
            .AsQueryable();

        // Without this call the query uses the context's default tracking behaviour.
        if (tracking)
        {
            query = query.AsTracking();
        }
        
        return await query.FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted);
    }

    public async Task<Manager?> UpdateManagerAsync(Manager existedManager, AdminManagerUpdateModel model)
    {
        // This is deferred and is only enumerated in AddRangeAsync below, after the loops, which
        // change no RestaurantId. With existing links {A, B} and requested {B, C}, A is flagged
        // deleted, B is restored and C is added.
        var restaurantsToAdd = model.Restaurants
            .Where(x => !existedManager.RestaurantManagers.Select(rm => rm.RestaurantId).Contains(x));
        var brandIds = await _context.Restaurant.Where(x => model.Restaurants.Contains(x.Id)).ToDictionaryAsync(x => x.Id, x => (Guid?)x.BrandId);

        var now = DateTime.UtcNow;

        foreach (var restaurantManager in existedManager.RestaurantManagers
                     .Where(x => !model.Restaurants.Contains(x.RestaurantId)))
        {
            restaurantManager.IsDeleted = true;
            restaurantManager.UpdatedAt = now;
        }

        foreach (var restaurantManager in existedManager.RestaurantManagers.Where(x => model.Restaurants.Contains(x.RestaurantId)))
        {
            restaurantManager.IsDeleted = false;
            restaurantManager.UpdatedAt = now;
        }

        existedManager.LastName = model.LastName;
        existedManager.FirstName = model.FirstName;
        existedManager.Username = model.Username;
        // The password is hashed again on every update, so the model must always carry the plain
        // password.
        existedManager.Password = Hasher.Create(model.Password);

        await _context.RestaurantManager.AddRangeAsync(restaurantsToAdd.Select(x => new RestaurantManager
            {
                ManagerId = existedManager.Id, RestaurantId = x, BrandId = brandIds.GetValueOrDefault(x),
            }));
        
        await _context.SaveChangesAsync();

        return existedManager;
    }

    /// <summary>
    /// Returns true when SaveChanges wrote at least one row.
    /// </summary>
    public async Task<bool> DeleteManagerAsync(Manager manager)
    {
        var now = DateTime.UtcNow;
        manager.IsDeleted = true;
        manager.UpdatedAt = now;

        foreach (var restaurantManager in manager.RestaurantManagers.Where(x => !x.IsDeleted))
        {
            restaurantManager.IsDeleted = true;
            restaurantManager.UpdatedAt = now;
        }
        
        return await _context.SaveChangesAsync() > 0;
    }

    public async Task<PagedList<AdminManagerDto>> GetManagersAsync(AdminManagerPageFilter filter)
    {
        // AsSingleQuery loads the nested links, brands and restaurants in one SQL statement.
        var query = _context.Manager
            .AsSingleQuery()
            .Include(x => x.RestaurantManagers)
            .ThenInclude(rm => rm.Brand)
            .ThenInclude(b => b.Restaurants)
            .Where(x => !x.IsDeleted);

        if (filter.BrandId.HasValue)
        {
            // This needs an active link to the brand whose brand also has a non-deleted
            // restaurant, which must be the requested one if RestaurantId is set.
            query = query.Where(x => x.RestaurantManagers
                .Any(rm => !rm.IsDeleted && rm.BrandId == filter.BrandId.Value &&
                           rm.Brand.Restaurants.Any(r => !r.IsDeleted && (!filter.RestaurantId.HasValue || r.Id == filter.RestaurantId))));
        }

        // This also needs an active link to that exact restaurant, so a link only to its brand
        // does not match.
        if (filter.RestaurantId.HasValue)
        {
            query = query.Where(x => x.RestaurantManagers
                .Any(rm => !rm.IsDeleted && rm.RestaurantId == filter.RestaurantId.Value));
        }

        // The filtered query is projected to DTOs, then paged by filter.Page and filter.Count.
        return await PagedList<AdminManagerDto>.CreateAsync(query.MapManagerToDto(), filter.Page, filter.Count);
    }
}
