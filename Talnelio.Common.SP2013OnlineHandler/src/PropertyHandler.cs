using System.Linq;
using System.Reflection;

namespace Talnelio.Common.SP2013OnlineHandler
{
    /// <summary>
    /// Copies the values of one object's properties to the properties of the same name (any case)
    /// and type of another, as from a web service's data type to the remote service's.
    /// </summary>
    internal static class PropertyHandler
    {
        public static void SetProperties(PropertyInfo[] sourceProperties, PropertyInfo[] targetProperties, object source, object target)
        {
            foreach (PropertyInfo targetProperty in targetProperties.Where(p => p.CanWrite))
            {
                PropertyInfo sourceProperty = sourceProperties.FirstOrDefault(p => p.CanRead && p.PropertyType == targetProperty.PropertyType
                    && string.Equals(p.Name, targetProperty.Name, System.StringComparison.OrdinalIgnoreCase));
                if (sourceProperty != null)
                    targetProperty.SetValue(target, sourceProperty.GetValue(source, null), null);
            }
        }
    }
}
