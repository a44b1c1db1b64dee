using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.MigrationVerification;

namespace Talnelio.DE2.BusinessLogic.GUI.Commands
{
	/// <summary>
	/// Hands the verification files the export for verification wrote (one folder per list under
	/// the given folder) to the post-migration verification service, which verifies them against
	/// the target.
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
			bool registered = PostMigrationVerificationServiceClient.RegisterMigrationVerificationTask(_verificationFilesLocation, _useMigrationApi);
			Log.WriteLine(registered ? LogLevel.Info : LogLevel.Error, "MigrationVerification",
				"Verification of '{0}' {1} the post-migration verification service", _verificationFilesLocation,
				registered ? "registered with" : "could not be registered with");
			return registered;
		}
	}
}
