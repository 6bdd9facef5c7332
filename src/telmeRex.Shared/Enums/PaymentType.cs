/*
 * Two payment kinds with implicit values 0 and 1, so a default PaymentType is Offline.
 */
namespace telmeRex.Shared.Enums;

public enum PaymentType
{
    Offline,
    CloudPayments
}
