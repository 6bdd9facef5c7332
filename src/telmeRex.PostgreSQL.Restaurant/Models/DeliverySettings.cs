/*
 * Per-restaurant delivery settings: one settings object each for the API, Telegram bot and email
 * channels, and flags saying which API capabilities (zones, menu, stop list, order sending) are
 * present.
 */
using telmeRex.Models.Restaurant.Common;
using System;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class DeliverySettings
{
    public Guid Id { get; set; }
    public Guid RestaurantId { get; set; }
    public ApiDeliverySettingsBase ApiDeliverySettings { get; set; }
    public TelegramBotDeliverySettingsBase TelegramBotDeliverySettings { get; set; }
    public EmailDeliverySettingsBase EmailDeliverySettings { get; set; }
    public bool HasZonesApi { get; set; }
    public bool HasMenuApi { get; set; }
    public bool HasStopListApi { get; set; }
    public bool HasSendOrderApi { get; set; }
    /// <summary>
    /// Single navigation back to the owning restaurant, paired with Restaurant.DeliverySettings.
    /// </summary>
    public virtual Restaurant Restaurant { get; set; }
}
