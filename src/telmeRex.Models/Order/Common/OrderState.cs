/*
 * Order lifecycle states stored in a byte and numbered in declaration order, 0 for Draft to 9 for
 * Cancel, each with display text. Inserting a member renumbers every member after it.
 */
using System.ComponentModel;

namespace telmeRex.Models.Order.Common;

public enum OrderState : byte
{
    [Description("Черновик")]
    Draft,
    [Description("Создан")]
    Created,
    [Description("Принят")]
    Accepted,
    [Description("Оплата")]
    PaymentProcessing,
    [Description("Ожидание оплаты")]
    AwaitPaymentProcessing,
    [Description("Отправляется")]
    Sending,
    [Description("Отправлен")]
    Sent,
    [Description("Собран")]
    Assembled,
    [Description("Доставлен")]
    Delivered,
    [Description("Отменён")]
    Cancel
}
