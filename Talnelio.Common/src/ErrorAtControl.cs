/*
 * Pairs an error message with the WinForms control it belongs to, and gives an Empty value plus
 * equality that compares both fields.
 */
using System.Windows.Forms;

namespace Talnelio.Common
{
    //Структура состоит из: текст ошибки и контрол, к которому прикреплена ошибка
  public struct ErrorAtControl
  {
    public string ErrorMessage;
    public Control Control;

    public ErrorAtControl(string errorMessage, Control control)
    {
      ErrorMessage = errorMessage;
      Control = control;
    }

    public static ErrorAtControl Empty = new ErrorAtControl(null, null);
    public bool IsEmpty
    {
      get { return ErrorMessage == null && Control == null; }
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    /// <summary>
    /// Casting to object boxes the value, so ValueType.Equals compares the message and the control
    /// field by field.
    /// </summary>
    public static bool operator ==(ErrorAtControl eac1, ErrorAtControl eac2)
    {
      return eac1.Equals((object)eac2);
    }

    public static bool operator !=(ErrorAtControl eac1, ErrorAtControl eac2)
    {
      return !(eac1 == eac2);
    }
  }
}
