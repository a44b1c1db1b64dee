/*
 * Ways a choice value is presented: radio buttons, dropdown or checkboxes.
 */
namespace Talnelio.Common.SPS2003Handler
{
    public enum ChoiceFormatsEnum
    {
        RadioButtons,
        Dropdown,
        Checkboxes
    }
}
