/*
 * Converts rule-set selections between string-keyed and InfoStoreType-keyed dictionaries through
 * two static methods, so the instance constructor holds no state.
 */
using System;
using System.Collections.Generic;

namespace Talnelio.DE2.BusinessLogic
{
    public class RuleSetConverter
    {

        public static Dictionary<InfoStoreType, string> ConvertToInfoStoreDictionary(Dictionary<string, string> optionselectedRuleSets)
        {
            Dictionary<InfoStoreType, string> ret = new Dictionary<InfoStoreType, string>();
            foreach (KeyValuePair<string, string> kvp in optionselectedRuleSets)
            {
                string key = kvp.Key;
                string value = kvp.Value;
                try
                {
                    // Parsing ignores case. A key that names no member throws, and the empty catch
                    // silently drops that entry.
                    InfoStoreType type = (InfoStoreType)Enum.Parse(typeof(InfoStoreType), key, true);
                    // The indexer overwrites, so when two keys parse to the same type (for example
                    // "FileSystem" and "filesystem"), the value enumerated last wins.
                    ret[type] = value;
                    if (type == InfoStoreType.FileSystem) //In case there is RulesSet named "Filesystem" and no Hyperwave
                    {
                        // A FileSystem entry also fills HyperWave. If a real "HyperWave" key is
                        // enumerated after it, that key's value replaces the copy; if it comes
                        // before, the copy replaces it.
                        ret[InfoStoreType.HyperWave] = value; //Support OLD RuleSets
                    }
                }
                catch { }
            }
            return ret;
        }

        public static Dictionary<string, string> ConvertToStringDictionary(Dictionary<InfoStoreType, string> optionselectedRuleSets)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            foreach (KeyValuePair<InfoStoreType, string> kvp in optionselectedRuleSets)
            {
                string value = kvp.Value;
                try
                {
                    // Keys become enum names through ToString; a value with no named member turns
                    // into its numeric text.
                    ret[kvp.Key.ToString()] = value;
                }
                catch { }
            }
            return ret;
        }
        public RuleSetConverter()
        {
        }
    }
}
