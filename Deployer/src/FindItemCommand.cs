/*
 * Opens the main form's find window and passes along whether all matches are wanted.
 */
using Talnelio.Common.Commands;

namespace Talnelio.DE2
{
	public class FindItemCommand : Command
	{
		/// <summary>
		/// Stays false when the parameterless constructor is used.
		/// </summary>
		private readonly bool _findAll;

		public FindItemCommand()
			:base()
		{
		}

		public FindItemCommand(bool findAll)
		{
			_findAll = findAll;
		}

		public override string Description
		{
			get { return "Find Item"; }
		}

        protected override bool ConcreteEnabled
        {
            get
            {
                // Requires an open project that reports itself ready.
                return MainForm.Instance.CurrentProject != null && MainForm.Instance.CurrentProject.IsReady;
            }
        }

		protected override bool ConcreteExecute()
		{
			MainForm.Instance.ShowFindForm(_findAll);
			return true;
		}
	} //end class FindItemCommand
} //end namespace Talnelio.DE2
