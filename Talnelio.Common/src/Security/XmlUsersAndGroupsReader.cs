/*
 * Builds a list of ADUser and ADGroup objects from an XML file, making one per start element named
 * UsersOrGroups, read from its attributes. Name, Domain and GroupType are decoded through
 * GetDecodedValue; the IsGroup attribute picks which type is built. Any exception stops the read
 * and is logged, and the entities already collected are still returned.
 */
namespace Talnelio.Common.Security
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    /// <summary>
    /// Reads users and groups from an XML file.
    /// </summary>
    public class XmlUsersAndGroupsReader
    {
        public IEnumerable<IADSecurityEntity> Import(string xmlPath)
        {
            var securityEntities = new List<IADSecurityEntity>();
            // A null or empty path yields an empty list without touching the file system.
            if (string.IsNullOrEmpty(xmlPath))
            {
                return securityEntities;
            }

            // A missing file, malformed XML or a bad IsGroup value all land in the catch below;
            // items added before the failure stay in the list.
            try
            {
                var settings = new XmlReaderSettings { IgnoreComments = true };
                using (var reader = XmlReader.Create(xmlPath, settings))
                {
                    while (reader.Read())
                    {
                        if (reader.Name != "UsersOrGroups")
                        {
                            continue;
                        }

                        // Skips the end tag of a UsersOrGroups element, which has the same Name,
                        // so each element is read only once.
                        if (!reader.IsStartElement())
                        {
                            continue;
                        }

                        var userOrGroupName = this.GetDecodedValue(reader.GetAttribute("Name"));
                        var domain = this.GetDecodedValue(reader.GetAttribute("Domain"));
                        var whoRegistered = reader.GetAttribute("Registered");
                        var isGroupStr = reader.GetAttribute("IsGroup");
                        var registered = reader.GetAttribute("Registered");
                        var isGroup = false;
                        // A missing or empty IsGroup means a user. bool.Parse accepts "true" or
                        // "false" in any case, so "True" gives a group and "yes" throws
                        // FormatException.
                        if (!string.IsNullOrEmpty(isGroupStr))
                        {
                            isGroup = bool.Parse(isGroupStr);
                        }

                        IADSecurityEntity sEntity;
                        if (isGroup)
                        {
                            sEntity = new ADGroup(userOrGroupName, domain,
                                this.GetDecodedValue(reader.GetAttribute("GroupType")), whoRegistered, registered);
                        }
                        else
                        {
                            sEntity = new ADUser(userOrGroupName, domain, whoRegistered, registered);
                        }

                        securityEntities.Add(sEntity);
                    }

                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Low, this, "Unable to import {0}. Error: {1}", xmlPath, ex);
            }

            return securityEntities;
        }

        private string GetDecodedValue(string encodedValue)
        {
            // Null or empty input gives an empty string instead of null, so a missing Name or
            // Domain reaches the ADUser or ADGroup constructor as "".
            var decodedValue = string.Empty;

            if (!string.IsNullOrEmpty(encodedValue))
            {
                decodedValue = XmlUtils.GetXmlDecodedString(encodedValue);
            }

            return decodedValue;
        }
    }
}
