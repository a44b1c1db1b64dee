/*
 * Orders ADUser objects by their ToString text, ignoring case, for sorting.
 */
using System.Collections.Generic;
using Talnelio.Common.Security;

namespace Talnelio.DE2.SPS2003
{
	class ADUserComparer: IComparer<ADUser>
	{
        public int Compare(ADUser x, ADUser y)
		{
            return string.Compare(x.ToString(), y.ToString(), true);
		}
	}
}
