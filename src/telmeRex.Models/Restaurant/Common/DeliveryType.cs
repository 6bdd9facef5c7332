/*
 * Order fulfilment modes; Delivery is 0, so an unset field means Delivery.
 */
namespace telmeRex.Models.Restaurant.Common;

public enum DeliveryType
{
    Delivery,
    TakeAway
}
