/*
 * Builds a date's window from optional times and shifts UTC times by whole hours. A null start
 * means midnight and a null end means the next midnight; 12:00 UTC with 3 gives 15:00+03:00.
 */
namespace telmeRex.Models.Common.Extensions;

public static class DateTimeExtensions
{
    public static (DateTime From, DateTime To) ToDateTimePeriod(this DateTime date, TimeOnly? from, TimeOnly? to,
        DateTimeKind kind)
    {
        var day = DateTime.SpecifyKind(date.Date, kind);
        var dateFrom = day + (from?.ToTimeSpan() ?? TimeSpan.Zero);
        var dateTo = to.HasValue ? day + to.Value.ToTimeSpan() : day.AddDays(1);

        // An end at or before the start moves to the next day: 22:00 to 02:00 ends at 02:00 the
        // next day.
        return (dateFrom, dateTo <= dateFrom ? dateTo.AddDays(1) : dateTo);
    }

    public static DateTimeOffset ToDateTimeDto(this DateTime utcDateTime, int timeZone)
    {
        var offset = TimeSpan.FromHours(timeZone);
        // The kind is cleared because DateTimeOffset rejects a Utc DateTime paired with a non-zero
        // offset.
        return new DateTimeOffset(DateTime.SpecifyKind(utcDateTime, DateTimeKind.Unspecified) + offset, offset);
    }
}
