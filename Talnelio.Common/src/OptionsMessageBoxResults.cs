using System.Windows.Forms;
using Talnelio.Common.Collection;
using System.Xml.Serialization;

namespace Talnelio.Common
{
    /// <summary>
    /// Contains values as the result that the user has selected for a specific confirmation dialog 
    /// that contains checkboxes regarding of being saved for the future usage 
    /// </summary>
    public class OptionsMessageBoxResults : SerializableDictionary<string, DialogResult> { }
}
