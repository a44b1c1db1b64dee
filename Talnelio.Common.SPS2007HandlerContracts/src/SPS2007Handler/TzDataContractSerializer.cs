/*
 * Turns data-contract objects into XML strings and back using DataContractSerializer. Serialize
 * takes the type from o at runtime, so o must not be null. Deserialize needs the expected type and
 * returns object for the caller to cast.
 */
using System;
using System.Xml;
using System.IO;
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2007Handler
{
	public class TzDataContractSerializer
	{
		public static string Serialize (object o)
		{
			DataContractSerializer serializer = new DataContractSerializer (o.GetType ());
			using (StringWriter sw = new StringWriter ()) {
				using (XmlWriter writer = new XmlTextWriter (sw)) {
					serializer.WriteObject (writer, o);
					return sw.ToString ();
				}
			}
		}

		public static object Deserialize (string str, Type objectType)
		{
			DataContractSerializer dcs = new DataContractSerializer (objectType);
			using (StringReader sr = new StringReader (str)) {
				// With no resolver and DTDs prohibited, input containing a DOCTYPE makes the
				// reader throw instead of loading external content.
				using (XmlReader reader = new XmlTextReader (sr) { XmlResolver = null, DtdProcessing = DtdProcessing.Prohibit }) {
					return dcs.ReadObject(reader);
				}
			}
		}
	}

}
