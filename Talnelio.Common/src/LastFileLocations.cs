using Talnelio.Common.Collection;

namespace Talnelio.Common
{
    /// <summary>
    /// Contains the last locations of different dialogs used on the page "File", when the user do Save, Open, etc. 
    /// </summary>
    public class LastFileLocations : SerializableDictionary<string, string> 
    {
    }
}
