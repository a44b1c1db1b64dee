/*
 * Display formats for dates, from full date-time to month-year only.
 */
namespace Talnelio.Common.SPS2003Handler
{
    public enum DateFormatEnum
    {
        DateTime,
        DateOnly,
        TimeOnly,
        ISO8601Gregorian,
        MonthDayOnly,
        MonthYearOnly
    }
}
