/*
 * Creates a taxonomy term under a term set, or under a parent term when one is given, labelled in
 * the current culture's LCID. A name of the form "Label|id" takes its Guid from the text after the
 * first '|'; any other name gets a new Guid.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Taxonomy;
using System;
using System.Globalization;
using SPTaxonomy = Microsoft.SharePoint.Taxonomy;

internal class TermCreator
{
    internal static Term CreateTermFromPath(TermSet termSet, Term parentTerm, string name)//Add new term or sub term to the TermSet
    {
        var termId = Guid.NewGuid();
        int separator = name.IndexOf('|');
        if (separator > -1)
        {
            // For "Sales|<guid text>", the label is "Sales" and the Guid is parsed from the rest;
            // text that is not a valid Guid makes the constructor throw.
            string idText = name.Substring(separator + 1, name.Length - separator - 1);
            termId = new Guid(idText);
            if (parentTerm == null)
            {
                return termSet.CreateTerm(name.Substring(0, separator), CultureInfo.CurrentCulture.LCID, termId);
            }
            return parentTerm.CreateTerm(name.Substring(0, separator), CultureInfo.CurrentCulture.LCID, termId);
        }
        Term term;
        // A null parent places the term at the top level of the term set.
        if (parentTerm == null)
        {
            term = termSet.CreateTerm(name, CultureInfo.CurrentCulture.LCID, termId);
        }
        else
        {
            term = parentTerm.CreateTerm(name, CultureInfo.CurrentCulture.LCID, termId);
        }
        return term;
    }
}
