/*
 * Enumerations for SharePoint field data types, note text formats, date display formats,
 * person-field selection modes, choice display styles and authentication modes. None of them
 * assigns explicit values, so each member's number is its position counted from zero.
 */
using System;

namespace Talnelio.Common.SP2013OnlineHandler
{
    /// <summary>
    /// Marked Serializable. Since the numbers follow declaration order, inserting or reordering
    /// members changes the value of every member after that point; Undefined is last, at 38.
    /// </summary>
    [Serializable]
    public enum PropertyType
    {
        Counter,
        DateTime,
        User,
        ModStat,
        Computed,
        Calculated,
        Integer,
        Text,
        Choice,
        MultiChoice,
        Note,
        File,
        Lookup,
        Number,
        Currency,
        Boolean,
        URL,
        Attachments,
        Guid,
        Recurrence,
        CrossProjectLink,
        Threading,
        ContentTypeId,
        ThreadIndex,
        LayoutVariationsField,
        Image,
        HTML,
        SummaryLinks,
        AllDayEvent,
        ContentTypeIdFieldType,
        LookupMulti,
        UserMulti,
        TargetTo,
        WorkflowEventType,
        WorkflowStatus,
        GridChoice,
        PageSeparator,
        Facilities,
        Undefined
    }

    public enum NoteTextTypeEnum
    {
        PlainText,
        RichText,
        EnhancedRichText,
        Unknown
    }

    public enum DateFormatEnum
    {
        DateTime,
        DateOnly,
        TimeOnly,
        ISO8601,
        MonthDayOnly,
        MonthYearOnly,
    }

    public enum UserSelectionMode
    {
        PeopleOnly,
        PeopleAndGroups,
        Unknown,
    }

    public enum ChoiceFormatsEnum
    {
        RadioButtons,
        Dropdown,
        Checkboxes
    }

    public enum SPAuthenticationMode
    {
        None,
        Windows,
        Passport,
        Forms,
        FBA,
        WBA
    }
}
