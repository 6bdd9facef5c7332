/*
 * Reads and writes restaurant promos through the EF Core context, logging failures. Listing builds
 * one IQueryable by stacking optional filters (manager ownership, restaurant, actuality, date
 * window, promo type, product type), then maps it to DTOs and pages it. Creation adds one promo
 * per restaurant id inside a single transaction. Updates and soft deletes act on an entity the
 * caller gets from GetPromoAsync, and they only call SaveChangesAsync, so that entity must be
 * tracked with its schedules loaded. HasManyIntersections counts a restaurant's live promos whose
 * period overlaps a given window.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using NetTopologySuite.Geometries;
using telmeRex.Models.Promo.Common;
using telmeRex.Models.Promo.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Context;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

public class PromoRepository : IPromoRepository
{
    private readonly TelmeRexContext _context;
    private readonly ILogger<PromoRepository> _logger;

    public PromoRepository(TelmeRexContext context,
        ILogger<PromoRepository> logger)
    {
        _context = context;
        _logger = logger;
    }

    /// <summary>
    /// Get data restaurant promo
    /// </summary>
    public async Task<PagedList<RestaurantPromoDto>> GetPromosAsync(RestaurantPromoFilter filter)
    {
        // Schedules are loaded with every promo. Each later Where narrows this same query, which
        // runs only when it is counted, listed or paged.
        IQueryable<Promo> source = _context.Promo
            .Include(x => x.PromoSchedules);

        // Restrict promos to those belonging to restaurants that the user manages
        if (filter.UserId.HasValue)
        {
            source = source.Include(x => x.Restaurant)
                .ThenInclude(x => x.RestaurantManagers)
                .Where(x =>
                    x.Restaurant.RestaurantManagers.Any(rm =>
                        rm.Manager.UserId == filter.UserId.Value));
        }

        // totalCount is taken here, after only the manager filter, and is passed to pagination as
        // the total. The restaurant, date, type and product filters below do not change it.
        var totalCount = source.Count();

        // A single RestaurantId wins over the RestaurantIds list. The list is applied only when it
        // is non-empty, so an empty list means no restaurant restriction.
        if (filter.RestaurantId.HasValue)
        {
            source = source.Where(x => x.RestaurantId == filter.RestaurantId);
        }
        else if (filter.RestaurantIds.Count > 0)
        {
            source = source.Where(x => filter.RestaurantIds.Contains(x.RestaurantId));
        }

        // A promo is actual when it is not soft-deleted and is either open-ended or ends after the
        // current UTC time; a DateTo equal to now is excluded.
        if (filter.IsActual)
        {
            source = source.Where(p => p.IsDeleted == false
                                       && (!p.DateTo.HasValue || p.DateTo.Value > DateTime.UtcNow));
        }

        if (filter.From.HasValue && filter.To.HasValue)
        {
            // With both bounds, a permanent promo matches if it starts by To, whether before From
            // or inside the window. A periodic promo matches if it is running at From (started by
            // From and ending after it) or starts inside [From, To]. Example: with window 1–10, a
            // period promo 5–20 matches by its start, while 0–1 does not, since DateTo must exceed
            // From.
            source = source.Where(x =>
                (x.PeriodMode == PeriodMode.Permanent &&
                 (x.DateFrom <= filter.From
                  || (filter.From <= x.DateFrom && x.DateFrom <= filter.To)))
                || (x.PeriodMode == PeriodMode.Period &&
                    ((x.DateFrom <= filter.From && x.DateTo > filter.From) ||
                     (filter.From <= x.DateFrom && x.DateFrom <= filter.To))));
        }
        else if (filter.From.HasValue && !filter.To.HasValue)
        {
            // With only From, every permanent promo matches, and a periodic one matches if it is
            // running at From or starts on or after it. To alone applies no date filter.
            source = source.Where(x =>
                x.PeriodMode == PeriodMode.Permanent ||
                (x.PeriodMode == PeriodMode.Period &&
                 (x.DateFrom <= filter.From &&
                     x.DateTo > filter.From || filter.From <= x.DateFrom)));
        }

        if (filter.PromoTypes.Count > 0)
        {
            source = source.Where(x => filter.PromoTypes.Contains((int)x.Type));
        }

        if (filter.ProductTypes.Count > 0)
        {
            // For each requested product type, a separate query fetches the ids of promos whose
            // ProductTypes contain it. The ids are gathered, duplicates included, and applied as
            // an id filter, so a promo matches if it has any of the types.
            var promoIds = new List<Guid>();
            foreach (var productType in filter.ProductTypes)
            {
                promoIds.AddRange(source
                    .Where(x => x.ProductTypes.Contains((ProductType)productType))
                    .Select(x => x.Id)
                    .ToList());
            }

            source = source.Where(promo => promoIds.Contains(promo.Id));
        }

        var result = RestaurantMapper.MapPromoToDto(source);

        if (filter.UsePagination)
        {
            return await PagedList<RestaurantPromoDto>.CreateAsync(
                result,
                filter.Page,
                filter.Count,
                totalCount);
        }

        // Without pagination, every matching row comes back as a single page numbered 1.
        return await PagedList<RestaurantPromoDto>.CreateSinglePageAsync(result, 1);
    }

    /// <summary>
    /// Create restaurant promo
    /// </summary>
    public async Task<bool> CreatePromoAsync(RestaurantPromoCreateModel model)
    {
        // All new promos are saved by one SaveChangesAsync inside the transaction, so either every
        // restaurant gets its copy or none does.
        using (var transaction = _context.Database.BeginTransaction())
        {
            try
            {
                foreach (var restaurantId in model.RestaurantIds)
                {
                    // Each restaurant gets its own Promo with the same dates, type, condition and
                    // product types. An empty RestaurantIds list saves nothing and still returns
                    // true.
                    var promo = new Promo
                    {
                        RestaurantId = restaurantId,
                        DateFrom = model.DateFrom,
                        DateTo = model.DateTo,
                        Type = model.Type,
                        TypeData = model.TypeData,
                        ConditionType = model.ConditionType,
                        ConditionData = model.ConditionData,
                        PeriodMode = model.PeriodMode,
                        ProductTypes = model.ProductTypes
                    };
                    await _context.AddAsync(promo);
                }

                await _context.SaveChangesAsync();

                transaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                // The failure is logged without the exception, the transaction is rolled back and
                // the exception is rethrown, so callers never receive false.
                _logger.LogError("An exception occurred when saving the stock list on the restaurant");
                transaction.Rollback();
                throw ex;
            }
        }
    }

    public async Task<bool> HasManyIntersections(Guid restaurantId, DateTime? from, DateTime? to, Guid? promoId = null, PeriodMode periodMode = PeriodMode.Permanent)
    {
        // The start of tomorrow in UTC serves as the reference point when a full window is not
        // given.
        var date = DateTime.UtcNow.AddDays(1).Date;

        // Candidates are this restaurant's non-deleted promos, excluding promoId when it is given.
        Expression<Func<Promo, bool>> whereExpression = x => 
            x.RestaurantId == restaurantId &&
            (!promoId.HasValue || x.Id != promoId) &&
            x.IsDeleted == false;
        
        // With both bounds, the test is the same overlap rule GetPromosAsync uses. Otherwise,
        // permanent promos always count, and periodic ones count if they are running tomorrow or
        // start from tomorrow on.
        Expression<Func<Promo, bool>> checkPromoPeriodExpression = from.HasValue && to.HasValue ?
            (Promo promo) => promo.PeriodMode == PeriodMode.Permanent &&
                             (promo.DateFrom <= from ||
                                 (from <= promo.DateFrom && promo.DateFrom <= to)) ||
                             (promo.PeriodMode == PeriodMode.Period &&
                              (promo.DateFrom <= from && promo.DateTo > from ||
                                  from <= promo.DateFrom && promo.DateFrom <= to))
            : (Promo promo) =>
                promo.PeriodMode == PeriodMode.Permanent ||
                promo.PeriodMode == PeriodMode.Period &&
                (promo.DateFrom <= date &&
                 promo.DateTo > date ||
                 promo.DateFrom >= date);

        int intersectionCount = await _context.Promo.AsQueryable()
            .Where(whereExpression)
            .CountAsync(checkPromoPeriodExpression);

        // The result is true only with two or more overlapping promos; a single overlap returns
        // false.
        return intersectionCount > 1;
    }

    /// <summary>
    /// Get restaurant promo
    /// </summary>
    /// <param name="id">Restaurant promo id</param>
    /// <param name="tracking">tracking</param>
    public async Task<Promo> GetPromoAsync(Guid id, bool tracking)
    {
        // Pass tracking as true when the result goes to UpdatePromoAsync or DeletePromoAsync,
        // because those only call SaveChangesAsync. A soft-deleted or unknown id yields null.
        IQueryable<Promo> source = _context.Promo.AsQueryable();

        if (tracking)
        {
            source = source.AsTracking();
        }

        return await source
            .Include(x => x.PromoSchedules)
            .FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted);
    }

    /// <summary>
    /// Update restaurant promo
    /// </summary>
    public async Task<Promo> UpdatePromoAsync(Promo existedPromo, RestaurantPromoUpdateModel model)
    {
        // Fields are overwritten in place. ConditionData is rebuilt from MinOrderSum alone, which
        // replaces any other condition data; RestaurantId and IsDeleted keep their current values.
        existedPromo.DateFrom = model.DateFrom;
        existedPromo.DateTo = model.DateTo;
        existedPromo.Type = model.Type;
        existedPromo.TypeData = model.TypeData;
        existedPromo.ConditionType = model.ConditionType;
        existedPromo.ConditionData = new PromoConditionData { MinOrderSum = model.MinOrderSum };
        existedPromo.PeriodMode = model.PeriodMode;
        existedPromo.ProductTypes = model.ProductTypes;

        await _context.SaveChangesAsync();

        return existedPromo;
    }

    /// <summary>
    /// Delete restaurant promo
    /// </summary>
    public async Task<bool> DeletePromoAsync(Promo promo)
    {
        // Deletion is soft: the promo and its loaded schedules are flagged, so the schedules must
        // have been included, as GetPromoAsync does. The result is true if at least one row was
        // written.
        foreach (var schedule in promo.PromoSchedules)
        {
            schedule.IsDeleted = true;
        }

        promo.IsDeleted = true;

        return await _context.SaveChangesAsync() > 0;
    }
}
