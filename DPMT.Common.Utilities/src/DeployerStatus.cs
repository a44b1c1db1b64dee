/*
 * States a Deployer process can be in; Utils.GetDisplayStatus turns each into display text and
 * Utils.GetColorMatchingStatus turns each into a color.
 */
namespace DPMT.Common.Utilities
{
    public enum DeployerStatus
    {
        Opening,
        Saving,
        Closing,
        Committing,
        DoneCommitting,
        Idle,
        NonResponsive,
        NotRunning,
        ConnectingToSPS,
        AddingFileSystemRoot,
        Exporting,
        LoadingTDX,
        ConnectionWizardRunning,
        DeploymentWizardRunning,
        ConnectionFinished,
        GettingStartedWizardRunning
    }
}
