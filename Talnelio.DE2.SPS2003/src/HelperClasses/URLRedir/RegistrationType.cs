/*
 * Two explicitly numbered choices, Register as 0 and Unregister as 1.
 */
namespace Talnelio.DE2.SPS2003.HelperClasses.URLRedir
{
    public enum RegistrationType
    {
        Register = 0,
        Unregister = 1
    }
}
