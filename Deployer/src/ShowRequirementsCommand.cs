using Talnelio.Common.Commands;
using Talnelio.Common.Branding;

namespace Talnelio.DE2
{
    public class ShowRequirementsCommand : Command
    {
        #region Command Members Overrides

        public override string Description
        {
            get { return "Show Requirements and Permissions"; }
        }

        protected override bool ConcreteEnabled
        {
            get { return true; }
        }

        protected override bool ConcreteExecute()
        {
            // Opens the PDF next to the executable with the system's default handler (Utils.ExecuteFile,
            // which reaches it outside Windows too).
            Talnelio.Common.Utils.ExecuteFile(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Deployer User Guide.pdf"));
            return true;
        }

        #endregion
    }
}
