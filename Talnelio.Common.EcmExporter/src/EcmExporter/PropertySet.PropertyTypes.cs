using System;

namespace Talnelio.Common.EcmExporter
{
    /// <summary>
    /// Value order is the numeric code, so new members go at the end.
    /// </summary>
    public enum PropertyType
    {
        Boolean, Integer, FloatingPoint, DateTime, DateOnly, ShortText, LongText, Choice, MultipleChoice, 
        User, UserMulti, Computed, Recurrence, RecurrenceData, RichText, Size, HyperLink,
        // Kinds the exporters tell apart from the ones above (the eRoom exporter's Time, ECMobject and ECMset,
        // the LiveLink categories Form, State and Dictionary, the HPE Content exporter's Decimal and Double).
        // The exporters' other type names are written as the names above: this enum's names are written
        // into the export, where the XML store reads them.
        Time, ECMobject, ECMset, Form, State, Dictionary, Decimal, Double
    }

    /// <summary>
    /// Tells whether a UserMulti field may hold groups as well as users.
    /// </summary>
    public enum UserMultiType
    {
        UsersOnly, UsersAndGroups,
        Multiple = UsersAndGroups
    }
}
