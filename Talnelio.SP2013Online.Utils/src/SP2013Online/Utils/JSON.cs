using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using Talnelio.Common;

namespace Talnelio.SP2013Online.Utils
{
    public class JSON
    {
        private static readonly JavaScriptSerializer Serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };

        public static string Serialize(object obj)
        {
            return Serializer.Serialize(obj);
        }

        public static T Deserialize<T>(string jsonString)
        {
            return Serializer.Deserialize<T>(jsonString);
        }

        /// <summary>
        /// deserializes from the string that gets returned from calling the Sandboxed Solution.
        /// the Sandboxed Solution url gets wrapped with the text '<span> json string </span>'
        /// and in order to extract this json string you need to extract it frome between the <SPAN>...</SPAN>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="response"></param>
        /// <returns></returns>
        public static T DeserializeFromSandboxResponse<T>(string response)
        {
            try
            {
                // Matching ignores case, so "<SPAN>" is found as well.
                var spanSt = response.IndexOf("<span>", StringComparison.InvariantCultureIgnoreCase);
                // A result of -1 (no span at all) takes this path; the reply is parsed as it is,
                // and a reply that is not JSON ends at the exception below.
                if (spanSt<0)
                {
                    // The response is probably not starts with '<span>'
                    return Serializer.Deserialize<T>(response);
                }
                var spanEnd = response.IndexOf("</span>",spanSt, StringComparison.InvariantCultureIgnoreCase);

                // If the closing tag is missing, nothing is returned here and the method falls
                // through to the exception at the end.
                if (spanSt >= 0 & spanEnd > 0)
                {
                    // The 6 skips the length of "<span>"; for "x<span>{}</span>", spanSt is 1,
                    // spanEnd is 9 and the extracted text is "{}".
                    var json = response.Substring(spanSt + 6, spanEnd - spanSt - 6);
                    var builder = new StringBuilder();
                    using (var writer = new StringWriter(builder))
                    {
                        // &quot; is turned into \" before HTML decoding, so quotes that were
                        // encoded in the span come out escaped inside the JSON string values
                        // instead of ending them early.
                        HttpUtility.HtmlDecode(json.Replace("&quot;", @"\"""), writer);
                        json = builder.ToString();
                        return Serializer.Deserialize<T>(json);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is only logged here; every failure path ends at the throw below, which
                // carries the raw reply.
                Logging.LogWriteLine(LogLevel.Error,string.Format("Response recieved from wsp :\r\n{0}",response),ex);
            }

            throw new Exception(string.Format("Failed to communicate with the Sandboxed solution in the site collection. Please make sure that the solution is installed properly\r\n{0}", response));
        }
    }
}
