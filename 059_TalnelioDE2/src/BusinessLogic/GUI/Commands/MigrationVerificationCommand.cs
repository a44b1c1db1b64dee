using System.IO;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Commands;

namespace Talnelio.DE2.BusinessLogic.GUI.Commands
{
	/// <summary>
	/// Starts the post-migration verification of the CSV files the export for verification wrote
	/// (one folder per list under the project's verification folder).
	/// The verification itself is done by the post-migration verification module (075), which is
	/// not in this build: the command finds the files and tells the user it cannot verify them.
	/// </summary>
	public class MigrationVerificationCommand : Command
	{
		private readonly string _verificationFilesLocation;
		private readonly bool _useMigrationApi;

		public MigrationVerificationCommand(string verificationFilesLocation, bool useMigrationApi)
		{
			_verificationFilesLocation = verificationFilesLocation;
			_useMigrationApi = useMigrationApi;
		}

		public override string Description
		{
			get { return "Post migration verification"; }
		}

		protected override bool ConcreteExecute()
		{
			string[] files = Directory.Exists(_verificationFilesLocation)
				? Directory.GetFiles(_verificationFilesLocation, "*.csv", SearchOption.AllDirectories)
				: new string[0];

			if (files.Length == 0)
			{
				MessageBox.Show("No verification files were found in '" + _verificationFilesLocation + "'.", "Post migration verification");
				return false;
			}

			Log.WriteLine(LogLevel.Info, "MigrationVerification", "{0} verification files in {1} (migration API: {2})",
				files.Length, _verificationFilesLocation, _useMigrationApi);
			MessageBox.Show("The post migration verification module is not part of this build; " + files.Length +
				" verification files are kept in '" + _verificationFilesLocation + "'.", "Post migration verification");
			return false;
		}
	}
}
