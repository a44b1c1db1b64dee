/*
 * Declares a command described as Merge Properties; executing it does nothing except return true.
 */
using Talnelio.Common.Commands;
using Talnelio.Common.Windows;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2
{
	public class ShowMergePropertiesFormCommand : Command
	{
		public override string Description
		{
			get
			{
				return "Merge Properties";
			}
		}

		protected override bool ConcreteExecute()
		{
			return true;
		}
	} //end class ShowMergePropertiesFormCommand
} //end namespace Talnelio.DE2
