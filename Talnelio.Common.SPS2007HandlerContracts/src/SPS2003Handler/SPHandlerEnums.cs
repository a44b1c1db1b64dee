namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>Kind of the web-part object a TzSPWebPart was read from.</summary>
    public enum TzSPWebPartVType
    {
        V2,
        V3
    }

    /// <summary>Where a view definition came from.</summary>
    public enum SPViewSource
    {
        SPView,
        CAML,
        File,
        External,
        InfopathForms,
        ListDataSource,
        Sharepoint,
        SourceEnv,
        StyleSheetTransformed,
        List,
        ListItem,
        DataSource,
        Sp2010,
        Sp2013,
        SharePoint2003,
        SharePoint2007
    }

    /// <summary>Folder scope of a view.</summary>
    public enum SPHandlerViewScope
    {
        Default,
        Recursive,
        RecursiveAll,
        FilesOnly,
        None
    }

    /// <summary>Which level of a file a view shows.</summary>
    public enum SPHandlerFileLevel
    {
        Published,
        Draft,
        Checkout
    }

    /// <summary>Default scope of a calendar view.</summary>
    public enum SPCalanderViewScope
    {
        Month,
        Week,
        Day,
        CurrentMonth,
        FirstDayOfMonth,
        FirstDayOfWeek,
        WeekWithWeekend,
        Dynamic,
        None,
        DayView,
        WeekView,
        MonthView,
        WideMonth
    }

    /// <summary>How the views of a list are handled when the list is deployed.</summary>
    public enum ListHandleViews
    {
        Nothing,
        NoIssue,
        AddNewViews,
        MergeViews,
        KeepListViews,
        SkipViews,
        DoNotMigrate,
        Delete,
        DisableViewCreation,
        CheckValues,
        RemoveAddedRemovedExisting,
        UpdateListFormToMatchOriginalList,
        UpdatePropertiesInLerots,
        Ignore,
        NewVersion,
        NewByVersion,
        ReplaceAllViews,
        // The views option's (018 HandleViews) names, as the source handler maps them.
        Add = AddNewViews,
        Replace = MergeViews
    }

    /// <summary>How InfoPath templates already on the target form library are handled.</summary>
    public enum InfoPathTemplateHandling
    {
        None,
        KeepTemplateHandling,
        OneContentTypePerTemplate,
        OneContentTypePerTemplateAndFormLevel
    }
}

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>Severity of a message reported while reading Active Directory.</summary>
    public enum ADStatusMessageType
    {
        Ok,
        Verbose,
        Info,
        Information,
        NoOfEntitiesInADomain,
        Warning,
        Error,
        Critical,
        Fatal
    }
}
