using System.Linq;
using System.Web;
using System.Xml.Serialization;
using Talnelio.Common.Collection;

namespace Talnelio.Common
{
    /// <summary>
    /// Represents invalid chars with values to be replaced with
    /// </summary>
    public class InvalidCharsMap : SerializableDictionary<string, string>, IInvalidCharsMap
    {
        /// <summary>
        /// Key for the updating when the mapping targertes to any other character. 
        /// </summary>
        public string OthersMapping
        {
            // If Others is stored empty, this returns empty. Only a missing Others key yields
            // DefaultMapping.
            get { return GetMapping(Others); }
            set { SetMapping(Others, value); }
        }

        /// <summary>
        /// Key for the updating when the mapping that is not url firendly. 
        /// </summary>
        public static string DefaultMapping = HttpUtility.UrlEncode("_");
        static string Others = "others";
        
        public static char[] InvalidChars = new char[] 
        {
            '~', '#','%','&', '*', '{', '}', '+', '\\', ':', '"', '|', '<', '>', '?', '/', '[', ']', '=', ',', ';', '@', '\'' 
        };

        public static string[] ReserveName = new string[] {"aux", "con", "nul", "prn", "com1", "com2", "com3", "com4", "com5", 
            "com6", "com7", "com8", "com9", "lpt1", "lpt2", "lpt3", "lpt4", "lpt5", "lpt6", "lpt7", "lpt8", "lpt9" };

        /// <summary>
        /// Retrievies a value from mapping for a given invalid character. Otherwise string.Empty is returned
        /// </summary>
        public string GetMapping(string invalidValue)
        {
            return GetMapping(invalidValue, false);
        }

        /// <summary>
        /// Retrievies a value from mapping for a given invalid character. Otherwise string.Empty is returned
        /// </summary>
        public string GetMapping(string invalidValue, bool forceRealValue)
        {
            string result;
            bool exists = TryGetValue(invalidValue, out result);
            
            if (exists)
            {
                // A stored empty value means "use the others mapping", unless the caller forces
                // the stored value. The Others key itself is excluded, which prevents endless
                // recursion through OthersMapping.
                if (string.IsNullOrEmpty(result) && !forceRealValue && invalidValue != Others) return OthersMapping;
                return result;
            }

            // The others entry falls back to DefaultMapping when it was never set, even when
            // forceRealValue is true.
            if (invalidValue == Others) return DefaultMapping;

            // Forcing the real value returns empty instead of the others fallback, so callers can
            // tell that a character has no mapping of its own.
            if (forceRealValue) return string.Empty;
            return OthersMapping;
        }

        public string GetMapping(char invalidChar) 
        {
            return GetMapping(invalidChar.ToString(), false);
        }

        public string GetMapping(char invalidChar, bool forceRealValue)
        {
            return GetMapping(invalidChar.ToString(), forceRealValue);
        }

        /// <summary>
        /// Sets a value to be replaced with a character in the mapping
        /// </summary>
        public void SetMapping(string invalidValue, string validValue)
        {
            this[invalidValue] = validValue;
        }

        /// <summary>
        /// Sets a value to be replaced with a character in the mapping
        /// </summary>
        public void SetMapping(char invalidChar, string validValue)
        {
            SetMapping(invalidChar.ToString(), validValue);
        }

        /// <summary>
        /// Returns the stored value without fallback, or empty when the key is missing. The
        /// exception is Others, which still returns DefaultMapping.
        /// </summary>
        public string GetValue(string key)
        {
            return GetMapping(key, true);
        }
    }
}
