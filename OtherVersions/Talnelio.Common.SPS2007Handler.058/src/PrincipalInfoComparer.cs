/*
 * Compares principal infos as equal when both are non-null, have the same principal type and have
 * login names that match ignoring case. Hashing uses the lowercased login name, so equal entries
 * land in the same bucket.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Utilities;

internal class PrincipalInfoComparer : IEqualityComparer<SPPrincipalInfo>
{
    public bool Equals(SPPrincipalInfo x, SPPrincipalInfo y)
    {
        if (x != null)
        {
            if (y != null)
            {
                if (x.PrincipalType == y.PrincipalType)
                {
                    return (string.Compare(x.LoginName, y.LoginName, StringComparison.InvariantCultureIgnoreCase) == 0);
                }
            }
        }
        // A null on either side gives false, even when both are null.
        return false;
    }

    public int GetHashCode(SPPrincipalInfo obj)
    {
        return obj.LoginName.ToLowerInvariant().GetHashCode();
    }
}
