/*
 * Lets sets and dictionaries treat SPPrincipalInfo entries as duplicates when their principal
 * types match and their login names match regardless of case.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Utilities;

// Compares principals by type and login name, ignoring case
internal class PrincipalInfoComparer : IEqualityComparer<SPPrincipalInfo>
{
    public bool Equals(SPPrincipalInfo x, SPPrincipalInfo y)
    {
        // Null on either side counts as unequal, even when both are null.
        if (x == null || y == null)
        {
            return false;
        }
        if (x.PrincipalType != y.PrincipalType)
        {
            return false;
        }
        return string.Compare(x.LoginName, y.LoginName, StringComparison.InvariantCultureIgnoreCase) == 0;
    }

    public int GetHashCode(SPPrincipalInfo obj)
    {
        // Lowercasing the name gives equal hashes to names that differ only in case.
        return obj.LoginName.ToLowerInvariant().GetHashCode();
    }
}
