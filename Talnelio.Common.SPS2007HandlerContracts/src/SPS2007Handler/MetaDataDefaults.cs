/*
 * Pairs a field name with its default value in two public fields.
 */
namespace Talnelio.Common.SPS2007Handler
{
	public class MetaDataDefaults
	{
		public string FieldName;
		public string DefaultValue;
	}
}
