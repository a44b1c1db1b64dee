using System;

namespace Talnelio.Common.EcmExporter
{
    /// <summary>
    /// Value order is the numeric code, so new members go at the end.
    /// </summary>
    public enum PropertyType
    {
        Boolean, Integer, FloatingPoint, DateTime, DateOnly, ShortText, LongText, Choice, MultipleChoice, 
        User, UserMulti, Computed, Recurrence, RecurrenceData, RichText, Size, HyperLink
    }

    /// <summary>
    /// Tells whether a UserMulti field may hold groups as well as users.
    /// </summary>
    public enum UserMultiType
    {
        UsersOnly, UsersAndGroups
    }
}
