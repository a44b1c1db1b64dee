/*
 * Supplies WinForms link labels and text, picked by an isFirst flag, plus a general label and
 * text.
 */
using System.Windows.Forms;

namespace Talnelio.Common.RuleEngine.Gui
{
    public interface IRuleEditor
    {
        LinkLabel GetEventLabel(bool isFirst);
        LinkLabel GetLabel(bool isFirst);
        string GetText(bool isFirst);
        LinkLabel GetGeneralLabel();
        string GetGeneralText();
    }
}
