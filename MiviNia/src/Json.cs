using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

namespace MiviNia
{
    public class Json
    {
        public static string Serialize(object obj)
        {
            var serializer = new JavaScriptSerializer();
            serializer.MaxJsonLength = Int32.MaxValue;
            return serializer.Serialize(obj);
        }

        public static T Deserialize<T>(string jsonString)
        {
            var serializer = new JavaScriptSerializer();
            serializer.MaxJsonLength = Int32.MaxValue;
            return serializer.Deserialize<T>(jsonString);
        }

        public static T DeserializeFromSandboxResponse<T>(string response)
        {
            var serializer = new JavaScriptSerializer();
            serializer.MaxJsonLength = Int32.MaxValue;

            // Remove unneccessary tags
            int iTag1 = response.IndexOf("<span>", StringComparison.InvariantCultureIgnoreCase);
            int iTag2 = response.IndexOf("</span>", StringComparison.InvariantCultureIgnoreCase);

            if (iTag1 > 0 && iTag2 > 0)
            {
                response = response.Substring(iTag1 + 6, iTag2 - iTag1 - 6);

                var sb = new StringBuilder();
                using (var writer = new StringWriter(sb))
                {
                    // http://stackoverflow.com/questions/3441542/how-do-i-decode-ampxml-into-stringxml
                    HttpUtility.HtmlDecode(response, writer);
                    response = sb.ToString();
                    return serializer.Deserialize<T>(response);
                }
            }
            return default(T);
        }
    }
}
