/*
 * Creates a taxonomy term, either at the top of a term set or beneath a parent term, labelled in
 * the current culture's LCID. A label may carry the term's id after a pipe, and otherwise a new
 * random id is used.
 */
using Microsoft.SharePoint.Taxonomy;
using System;

internal class TermCreator
{
    internal static Term CreateTermFromLabel(TermSet termSet, Term parentTerm, string label)
    {
        int pipeIndex;
        string idText;
        Guid termId = Guid.NewGuid();
        // For "Sales|<guid text>", the name becomes "Sales" and the id is parsed from the text
        // after the first pipe, replacing the random one.
        if ((pipeIndex = label.IndexOf('|')) > -1)
        {
            idText = label.Substring(pipeIndex + 1, label.Length - pipeIndex - 1);
            // A malformed id makes the Guid constructor throw a FormatException, so no term is
            // created.
            termId = new Guid(idText);
            return parentTerm == null ? termSet.CreateTerm(label.Substring(0, pipeIndex), System.Globalization.CultureInfo.CurrentCulture.LCID, termId) : parentTerm.CreateTerm(label.Substring(0, pipeIndex),
      System.Globalization.CultureInfo.CurrentCulture.LCID, termId);
        }
        // With no pipe, the whole label is the name and the term gets the freshly generated id.
        return parentTerm == null ? termSet.CreateTerm(label, System.Globalization.CultureInfo.CurrentCulture.LCID, termId) : parentTerm.CreateTerm(label,
      System.Globalization.CultureInfo.CurrentCulture.LCID, termId);
    }
}
