/*
 * Saves a CookieContainer to a file with BinaryFormatter and reads it back. Reading goes through a
 * binder that accepts only the listed cookie-related type names. Any failure while reading gives
 * an empty container, so callers always get one they can use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Talnelio.DE2.Models
{
    internal static class CookieContainerHelpers
    {
        /// <summary>
        /// The file is created or truncated before serializing, and only serialization errors are
        /// swallowed. A failed write can therefore leave an empty or partial file, while an error
        /// from File.Create itself still reaches the caller.
        /// </summary>
        public static void WriteCookiesToDisk(string file, CookieContainer cookieJar)
        {
            using (Stream stream = File.Create(file))
            {
                try
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(stream, cookieJar);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// A missing file, an unreadable stream and a rejected type all end in a new empty
        /// container rather than an exception, and the caller cannot tell these cases apart.
        /// </summary>
        public static CookieContainer ReadCookiesFromDisk(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    using (Stream stream = File.Open(file, FileMode.Open))
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        formatter.Binder = new CookieTypesBinder();
                        return (CookieContainer)formatter.Deserialize(stream);
                    }
                }
            }
            catch (Exception)
            {
            }
            return new CookieContainer();
        }

        /// <summary>
        /// Every type named in the stream must appear in AllowedTypes by exact, case-sensitive full
        /// name, including nested ones written with '+'. Any other type stops deserialization with
        /// a SerializationException.
        /// </summary>
        private sealed class CookieTypesBinder : SerializationBinder
        {
            private static readonly HashSet<string> AllowedTypes = new HashSet<string>(StringComparer.Ordinal)
            {
                "System.Net.CookieContainer",
                "System.Net.PathList",
                "System.Net.PathList+PathListComparer",
                "System.Net.CookieCollection",
                "System.Net.Cookie",
                "System.Net.CookieVariant",
                "System.Uri",
                "System.Collections.Hashtable",
                "System.Collections.SortedList",
                "System.Collections.SortedList+SyncSortedList",
                "System.Collections.ArrayList",
                "System.DateTime",
                "System.Version",
                "System.String"
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                if (!AllowedTypes.Contains(typeName))
                    throw new SerializationException("Unexpected type in cookie cache: " + typeName);

                return Type.GetType(typeName + ", " + assemblyName, true);
            }
        }
    }
}
