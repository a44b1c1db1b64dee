/*
 * Creates a taxonomy term under the given parent term or, if the parent is null, directly in the
 * term set. The label uses the current culture's LCID.
 */
using System;
using Newtonsoft.Json;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using System.Globalization;

internal class TermFactory
{
    internal static Term CreateTermPath(TermSet termSet, Term term, String termName)
    {
        Guid newTermId = Guid.NewGuid();
        // A name such as "Sales|guid" creates the term "Sales" with that id, splitting at the
        // first '|'. Without a '|', a new random id is used. Text after the bar that is not a
        // valid Guid makes the constructor throw.
        int pos = termName.IndexOf('|');

        if (pos > -1)
        {
            newTermId = new Guid(termName.Substring(pos + 1, termName.Length - pos - 1));

            return term != null ? term.CreateTerm(termName.Substring(0, pos), CultureInfo.CurrentCulture.LCID, newTermId)
                        : termSet.CreateTerm(termName.Substring(0, pos), CultureInfo.CurrentCulture.LCID, newTermId);
        }

        var newTerm = term != null ? term.CreateTerm(termName, CultureInfo.CurrentCulture.LCID, newTermId)
                    : termSet.CreateTerm(termName, CultureInfo.CurrentCulture.LCID, newTermId);

        return newTerm;
    }
}
