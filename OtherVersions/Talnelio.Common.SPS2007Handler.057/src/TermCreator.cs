/*
 * Creates a taxonomy term named in the current culture's LCID, as a child of oldDefaultTerm when
 * one is given, otherwise directly in the term set. "Red|<guid>" yields a term "Red" with that
 * GUID; text without a bar gets a fresh GUID.
 */
using Microsoft.SharePoint.Taxonomy;
using System;

internal class TermCreator
{
    internal static Term CreateTermFromPath(TermSet entireTermSet, Term oldDefaultTerm, string valueSpacedString)
    {
        var id = Guid.NewGuid();
        int pos = valueSpacedString.IndexOf('|');
        if (pos > -1)
        {
            // Everything after the first bar must parse as a GUID, or the Guid constructor throws
            // FormatException.
            id = new Guid(valueSpacedString.Substring(pos + 1, valueSpacedString.Length - pos - 1));
        }
        return pos > -1
            ? oldDefaultTerm != null
                ? oldDefaultTerm.CreateTerm(valueSpacedString.Substring(0, pos), System.Globalization.CultureInfo.CurrentCulture.LCID, id)
                : entireTermSet.CreateTerm(valueSpacedString.Substring(0, pos), System.Globalization.CultureInfo.CurrentCulture.LCID, id)
            : oldDefaultTerm != null
                ? oldDefaultTerm.CreateTerm(valueSpacedString, System.Globalization.CultureInfo.CurrentCulture.LCID, id)
                : entireTermSet.CreateTerm(valueSpacedString, System.Globalization.CultureInfo.CurrentCulture.LCID, id);
    }

}
