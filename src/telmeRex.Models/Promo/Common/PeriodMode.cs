/*
 * Promo period modes; None is 0 and therefore the default.
 */
namespace telmeRex.Models.Promo.Common;

public enum PeriodMode
{
    None,
    Permanent,
    Period
}
