/*
 * Pairs a source property key with the name of the target property it maps to. The constructor is
 * private, so instances come only from NewInstance, which stores both strings unchanged.
 */
namespace Talnelio.DE2.XmlStore.PropertiesMerge
{
    public class SourcePropertyKeyWithTargetPropertyName
    {
        public string SourcePropertyKey;
        public string TargetPropertyName;

        private SourcePropertyKeyWithTargetPropertyName(string sourcePropertyKey, string targetPropertyName)
        {
            SourcePropertyKey = sourcePropertyKey;
            TargetPropertyName = targetPropertyName;
        }

        public static SourcePropertyKeyWithTargetPropertyName NewInstance(string sourcePropertyKey, string targetPropertyName)
        {
            return new SourcePropertyKeyWithTargetPropertyName(sourcePropertyKey, targetPropertyName);
        }
    }
}
