/*
 * Plain source-to-target URL pair with no serialization attributes.
 */
namespace Talnelio.Common.SPS2007LinkResolver
{
    public class RedirectionExtensionModel
    {
        public string SourceUrl { get; set; }

        public string TargetUrl { get; set; }
    }
}
