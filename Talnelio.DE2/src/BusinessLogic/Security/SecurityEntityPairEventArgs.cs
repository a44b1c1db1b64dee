/*
 * Carries the pair an event concerns and the mapping that raised the event.
 */
using System;

namespace Talnelio.DE2.BusinessLogic.Security
{
	public class SecurityEntityPairEventArgs : EventArgs
	{
		public readonly SecurityEntityPair Pair;
		public readonly SecurityEntityMapping Mapping;

		public SecurityEntityPairEventArgs(SecurityEntityPair pair, SecurityEntityMapping parentMapping)
		{
			Pair = pair;
			Mapping = parentMapping;
		}
	}
}
