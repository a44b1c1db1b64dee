/*
 * Converts objects to and from JSON with JavaScriptSerializer, with the length limit raised to
 * int.MaxValue. DeserializeFromSandboxResponse takes the text between the first "<span>" and the
 * first "</span>" in a response, HTML-decodes it, and deserializes that.
 */
using System;
using System.Text;
using System.IO;
using System.Web;
using System.Web.Script.Serialization;




namespace MiviNia
{
	public class Json
	{
		public static string Serialize(Object obj)
		{
		    var serializer = new JavaScriptSerializer {MaxJsonLength = int.MaxValue};

		    return serializer.Serialize(obj);
		}
		
		public static T Deserialize<T>(string jsonString)
        {
            var serializer = new JavaScriptSerializer {MaxJsonLength = int.MaxValue};

		    return serializer.Deserialize<T>(jsonString);
		}

        public static T DeserializeFromSandboxResponse<T>(string response)
        {
            var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

            var responseFormIndex = response.IndexOf("<span>", StringComparison.InvariantCultureIgnoreCase);
            var endFormIndex = response.IndexOf("</span>", StringComparison.InvariantCultureIgnoreCase);

            // A tag found at index 0 is treated like a missing tag, so the method returns
            // default(T).
            if (responseFormIndex <= 0 || endFormIndex <= 0)
                return default(T);

            // The 6 skips past "<span>". For example, "<span>" at 10 and "</span>" at 30 gives
            // Substring(16, 14).
            response = response.Substring(responseFormIndex+6, endFormIndex - responseFormIndex-6);

            var sb = new StringBuilder();

            using (var writer = new StringWriter(sb))
            {
                HttpUtility.HtmlDecode(response, writer);
                response = sb.ToString();
                var obj = serializer.Deserialize<T>(response);

                return obj;
            }
        }
    }
}
