using System.Diagnostics;

namespace Talnelio.Common.Global
{
    /// <summary>
    /// Helpers shared by the licence classes.
    /// </summary>
    public static class StaticMethods
    {
        /// <summary>
        /// The name of the class whose method called this one, as the log category.
        /// </summary>
        public static string LogClassName()
        {
            var method = new StackFrame(1, false).GetMethod();
            return method == null || method.DeclaringType == null ? string.Empty : method.DeclaringType.Name;
        }
    }
}
