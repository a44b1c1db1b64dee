/*
 * Kinds of feature content: list templates, instances, content types, fields, Unkown.
 */
namespace Talnelio.Common.SPS2003Handler
{
    public enum FeatureType
    {
        ListTemplate,
        ListInstance,
        ContentTypes,
        Fields,
        Unkown
	}
}
