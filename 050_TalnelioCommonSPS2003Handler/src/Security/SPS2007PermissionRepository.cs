using System;
using System.Collections.Generic;

namespace Talnelio.Common.SPS2003Handler.Security
{
    /// <summary>
    /// The SharePoint 2007 permissions: one SPPermission for each SPBasePermissions flag.
    /// </summary>
    public static class SPS2007PermissionRepository
    {
        /// <summary>
        /// The permissions whose flags are set in the mask, in the enum's order.
        /// </summary>
        public static List<SPPermission> GetSPPermissionCollectionFromMask(SPBasePermissions mask)
        {
            var result = new List<SPPermission>();
            foreach (SPBasePermissions flag in Enum.GetValues(typeof(SPBasePermissions)))
            {
                ulong bits = (ulong)flag;
                // Single flags only: EmptyMask and FullMask are sums, not permissions.
                if (bits == 0 || (bits & (bits - 1)) != 0)
                    continue;
                if (((ulong)mask & bits) == bits)
                    result.Add(new SPPermission(flag.ToString(), flag.ToString(), (long)bits, flag.ToString(), true));
            }
            return result;
        }
    }
}
