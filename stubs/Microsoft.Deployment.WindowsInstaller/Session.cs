// Stand-in for the Windows Installer custom-action API: a custom action's session (its installer
// properties by name, kept in memory), the attribute that marks a custom action and its result.
using System;
using System.Collections.Generic;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum ActionResult { Success, UserExit, Failure, NotExecuted, SkipRemainingActions }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }

    public class Session
    {
        readonly Dictionary<string, string> _properties = new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>An installer property; one never set reads as an empty string.</summary>
        public string this[string property]
        {
            get { string value; return _properties.TryGetValue(property, out value) ? value : string.Empty; }
            set { _properties[property] = value; }
        }
    }
}
