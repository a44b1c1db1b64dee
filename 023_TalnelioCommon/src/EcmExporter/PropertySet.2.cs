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
        MultipleChoiceElement = MultipleChoice, MultipleChoiceLookup = MultipleChoice,
        // The eRoom and DM5 exporters' names. The eRoom exporter tells Time, ECMobject and ECMset apart
        // from the others (a switch lists them beside String, Text, Day and DayTime), so they are new codes
        // (numbered past HyperLink, as they follow aliases).
        Time = 17, ECMobject, ECMset,
        Text = LongText, Memo = LongText, Description = LongText, Html = RichText, htmlString = RichText,
        Long = Integer, Currency = FloatingPoint, Bool = Boolean, Yesno = Boolean,
        Date = DateOnly, Day = DateOnly, DayTime = DateTime, Uri = HyperLink, Url = HyperLink,
        Picklist = Choice, Enum = Choice, List = Choice, Static = Choice, ChoiceWithFillIn = Choice,
        MultiChoice = MultipleChoice, MultiChoiceWithFillIn = MultipleChoice, AllowMultipleChoice = MultipleChoice,
        MultiOption = MultipleChoice, AuthorityIdentifier = UserMulti, Object = ECMobject,
        // The LiveLink exporter's names. Form, State and Dictionary (the categories of an item) are told apart
        // from the others, so they are new codes (numbered past every other code, as they follow aliases).
        Form = 20, State, Dictionary,
        Combo = Choice, FixedList = Choice, Datalist = Choice, Lookup = Choice, ListOfItems = MultipleChoice,
        ListOfTexts = MultipleChoice, Multiple = MultipleChoice, ListOfUsers = UserMulti, Owner = User,
        YesNo = Boolean, Int = Integer, Numeric = FloatingPoint, DoubleNumber = FloatingPoint,
        // The HPE Content exporter's names. Its value switch tells Currency (FloatingPoint), Decimal and Double
        // apart, so Decimal and Double are new codes (numbered past every other code).
        Decimal = 23, Double,
        ID = User, VariableLengthText = LongText, Restricted = Choice, ListValue = Choice, NumberBoolean = RichText,
        // The Google exporter's names.
        PropertyTypeString = ShortText, PropertyTypeDate = DateTime, PropertyTypeURL = HyperLink, PropertyTypeInteger = Integer,
        PropertyTypeEnum = Choice, PropertyTypeUser = User, PropertyTypeMultilineString = LongText, PropertyTypeBool = Boolean,
        PropertyTypeMultiValued = MultipleChoice, PropertyTypeFloat = FloatingPoint, PropertyTypeComment = RichText,
        PropertyTypeRecurrenceData = RecurrenceData, PropertyTypeRecurrence = Recurrence, PropertyTypeLong = Size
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
