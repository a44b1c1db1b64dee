/*
 * Keeps a process-wide table of string resources keyed by any object, reached through a single
 * instance created on first access, and formats those strings with arguments.
 */
using System;
using System.Collections;
using System.Text;

namespace Talnelio.Common
{
	public class StringResourceManager
	{
        private readonly Hashtable _resources = new Hashtable();

		protected static StringResourceManager _instance;

		protected StringResourceManager()
		{
		}

		public static StringResourceManager Instance 
		{ 
			get 
			{
                if (_instance == null)
                    _instance = new StringResourceManager();

				return _instance;
			} 
		}

		/// <summary>
		/// Hashtable.Add throws on a duplicate key, so each key can be registered only once.
		/// </summary>
		public void AddString(object key, string value)
		{
			_resources.Add(key, value);
		}

		public string this[object key]
		{
			get 
			{
				// A missing key gives null rather than an exception.
				return	(string)_resources[key];
			}
		}

        public string FormatStringWithArgs(object key, params string[] args)
        {
            string ret;
            try
            {
                ret = this[key];
                // Placeholders for arguments the resource does not mention are appended, joined by
                // "; ", so those arguments still appear: "Saved {0}" with args a and b becomes
                // "Saved {0}{1}" and formats to "Saved ab".
                if (args != null && args.Length > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    if (args[0] == null)
                        sb.Append("{0}, and hmm...the rest of the args are null too...");
                    int pos = 0;
                    for (int i = 0; i < args.Length; i++)
                    {
                        try
                        {
                            string arg = "{" + i + "}";
                            if (ret.IndexOf(arg) != -1)
                                continue;
                            if (pos > 0)
                                sb.Append("; ");
                            sb.Append(arg);
                            pos++;
                        }
                        catch { }
                    }

                    if (pos > 0)
                        ret += sb.ToString();

                }
                ret = String.Format(ret, args);
            }
            catch
            {
                // Any failure, such as a missing resource or a malformed format string, falls back
                // to the unformatted resource; a null key gives null because the Hashtable indexer
                // rejects null.
                if (key == null)
                    ret = null;
                else
                    ret = this[key];
            }

            return ret;
        }
    }
}
