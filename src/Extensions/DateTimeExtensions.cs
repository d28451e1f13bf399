/*
 * Formats dates and converts between UTC and named time zones through TimeZoneInfo. Both
 * conversions look the zone up by id and turn lookup failures into ArgumentException, so callers
 * handle one exception type for a bad zone name.
 */
using System.Globalization;

namespace Lorvevia.Core.Extensions;

public static class DateTimeExtensions
{
    public static string ToPrettyDate(this DateTime date, CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(culture);
        
        // Gives eight digits, year then month then day, with no separators. The culture's calendar
        // decides those values.
        return date.ToString("yyyyMMdd", culture);
    }
    
    public static DateTime ConvertToLocalTimeZone(this DateTime utcDateTime, string ianaTimeZone)
    {
        // Local and Unspecified kinds are rejected, so the input must be tagged as UTC.
        if (utcDateTime.Kind != DateTimeKind.Utc)
        {
            throw new ArgumentException("The DateTime must be in UTC.", nameof(utcDateTime));
        }

        if (string.IsNullOrWhiteSpace(ianaTimeZone))
        {
            throw new ArgumentNullException(nameof(ianaTimeZone), "The IANA time zone cannot be null or empty.");
        }

        try
        {
            // Lookup errors caught below are rethrown as ArgumentException naming ianaTimeZone.
            var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(ianaTimeZone);
            return TimeZoneInfo.ConvertTimeFromUtc(utcDateTime, timeZoneInfo);
        }
        catch (TimeZoneNotFoundException)
        {
            throw new ArgumentException($"The time zone '{ianaTimeZone}' is invalid or not found.", nameof(ianaTimeZone));
        }
        catch (InvalidTimeZoneException)
        {
            throw new ArgumentException($"The time zone '{ianaTimeZone}' is invalid.", nameof(ianaTimeZone));
        }
    }
    
    /// <summary>
    /// No Kind check is done here. TimeZoneInfo reads an Unspecified value as wall-clock time in
    /// the zone, and it throws ArgumentException for a time that does not exist in that zone.
    /// </summary>
    public static DateTime ConvertToUtc(this DateTime localDateTime, string ianaTimeZone)
    {
        if (string.IsNullOrWhiteSpace(ianaTimeZone))
        {
            throw new ArgumentNullException(nameof(ianaTimeZone), "The IANA time zone cannot be null or empty.");
        }

        try
        {
            var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(ianaTimeZone);

            return TimeZoneInfo.ConvertTimeToUtc(localDateTime, timeZoneInfo);
        }
        catch (TimeZoneNotFoundException)
        {
            throw new ArgumentException($"The time zone '{ianaTimeZone}' is invalid or not found.", nameof(ianaTimeZone));
        }
        catch (InvalidTimeZoneException)
        {
            throw new ArgumentException($"The time zone '{ianaTimeZone}' is invalid.", nameof(ianaTimeZone));
        }
    }
}
