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
        // The names the Confluence exporter's properties use for the same types.
        String = ShortText, Other = ShortText, Number = FloatingPoint, TrueOnly = Boolean, Person = User,
        HyperlinkId = HyperLink, SingleChoiceElement = Choice, SingleChoiceLookup = Choice,
        MultipleChoiceElement = MultipleChoice, MultipleChoiceLookup = MultipleChoice
    }

    /// <summary>
    /// Tells whether a UserMulti field may hold groups as well as users.
    /// </summary>
    public enum UserMultiType
    {
        UsersOnly, UsersAndGroups
    }
}
