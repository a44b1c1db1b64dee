/*
 * Writes error-level diagnostics about items, files and named entries through Log.WriteLine,
 * tagging every line with one fixed source string. The three reporting helpers return silently
 * when they have nothing to report; otherwise they write a header line followed by one line per
 * related element.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Talnelio.Common;

internal class ItemLogHelper
{
    /// <summary>
    /// Only this wrapper takes an explicit level, and the reporting helpers below all call it with
    /// LogLevel.Error.
    /// </summary>
    internal static void WriteLevelMessage(LogLevel levell, string Message, params object[] Parameters)
    {
        Log.WriteLine(levell, "SPS2010RH.SvcImp.SPS2007TranslatorRH", Message, Parameters);
    }

    /// <summary>
    /// Uses the same source string as WriteLevelMessage but passes no level.
    /// </summary>
    internal static void WriteMessage(string Message, params object[] Parameters)
    {
        Log.WriteLine("SPS2010RH.SvcImp.SPS2007TranslatorRH", Message, Parameters);
    }

    internal static void ReportMissingItemValues(SPItem Item, string Message, List<string> pProblematicElements)
    {
        // A null or empty list means nothing to report, so not even the header is written.
        if ((pProblematicElements == null) || (pProblematicElements.Count <= 0))
        {
            return;
        }

        // FileRef supplies the item's path for the header; an item without one is skipped
        // entirely, even when problems were listed.
        object oURL = Item["FileRef"];
        if ((oURL == null) || (string.IsNullOrEmpty(oURL.ToString())))
        {
            return;
        }

        WriteLevelMessage(LogLevel.Error, "SPFile \"{0}\" is {1}.\r\nRelated elements:", oURL, Message);
        foreach (string sProblematicElement in pProblematicElements)
        {
            // Each element is passed as the message itself, with no parameters.
            WriteLevelMessage(LogLevel.Error, sProblematicElement);
        }
    }


    internal static void LogFileDetails(SPFile Item, string ListUrl, string Message, string sFieldCaption, List<string> pProblematicElements)
    {
        if ((pProblematicElements == null) || (pProblematicElements.Count <= 0))
        {
            return;
        }

        // The web part fixers pass (page, what was found, web part title, web URL) in the ListUrl,
        // Message and sFieldCaption slots; the page's folder stands for the list.
        WriteLevelMessage(LogLevel.Error, "ListItem \"{0}\" from the List \"{1}\" in the Web \"{2}\", field \"{3}\" is {4}.\r\nRelated elements:",
                           Item.Url,
                           Item.ParentFolder.Url,
                           sFieldCaption,
                           Message,
                           ListUrl);
        foreach (string sProblematicElement in pProblematicElements)
        {
            WriteLevelMessage(LogLevel.Error, sProblematicElement);
        }
    }

    internal static void LogPathMessage(string Message, string sFieldCaption)
    {
        // Here the message is the trigger: a null or empty message writes nothing, otherwise a
        // name header is written before it.
        if (string.IsNullOrEmpty(Message))
        {
            return;
        }

        WriteLevelMessage(LogLevel.Error, "WorkflowAssociation Name=\"{0}\"", sFieldCaption);
        WriteLevelMessage(LogLevel.Error, Message);
    }
}
