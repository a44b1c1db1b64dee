/*
 * Captures the property list an IPersistentCommand returns; the parameterless constructor leaves
 * Properties null.
 */
using System.Collections;

namespace Talnelio.DE2.BusinessLogic
{
	public class CommandExtraData
	{
		public ArrayList Properties;

		public CommandExtraData()
		{}

		public CommandExtraData (IPersistentCommand cmd)
		{
			Properties = cmd.GetProperties();
		}
	}
}
