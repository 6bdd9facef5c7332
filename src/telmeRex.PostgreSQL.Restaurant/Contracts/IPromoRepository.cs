/*
 * Declares asynchronous paging, creation, lookup, update and deletion of promos, plus an overlap
 * check on a restaurant's date range.
 */
using telmeRex.Models.Promo.Common;
using telmeRex.Models.Promo.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface IPromoRepository
{
    Task<PagedList<RestaurantPromoDto>> GetPromosAsync(RestaurantPromoFilter filter);
    Task<bool> CreatePromoAsync(RestaurantPromoCreateModel model);

    /// <summary>
    /// Because from and to are nullable, an open-ended range can be passed. promoId defaults to
    /// null and periodMode defaults to PeriodMode.None.
    /// </summary>
    Task<bool> HasManyIntersections(
        Guid restaurantId, 
        DateTime? from, 
        DateTime? to, 
        Guid? promoId = null,
        PeriodMode periodMode = PeriodMode.None);

    Task<Promo> GetPromoAsync(Guid id, bool tracking);
    Task<Promo> UpdatePromoAsync(Promo existedPromo, RestaurantPromoUpdateModel model);
    Task<bool> DeletePromoAsync(Promo promo);
}
