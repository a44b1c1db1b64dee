/*
 * Wizard buttons or actions, with Unknown listed first so that it is the default value, 0.
 */
namespace Talnelio.Common.Windows.Wizard
{
    #pragma warning disable 1591
    public enum WizardControl
    {
        Unknown,
        Next,
        Back,
        Cancel,
        Done,
        Pause
    }
    #pragma warning restore 1591
}
