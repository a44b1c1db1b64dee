/*
 * Shared base for package items: basic identity fields, a normalised version and a property bag
 * from which authors, times and export strings are read. Versions of one item form a doubly linked
 * chain through private left and right links, which AddVersion keeps in ascending major.minor
 * order, so any member can reach the oldest (Versions) or the newest (LatestVersion).
 * GetPropertyValue picks a string format for one property from the runtime type of its value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Talnelio.SPOMigrationPackage.Models
{
    public abstract class SpoItem
    {
        /// <summary>
        /// Only digits "major.minor" match; for any other text CompareVersionStrings reads both
        /// parts as 0, since TryParse of an empty group fails and yields 0.
        /// </summary>
        private static readonly Regex VersionExpression =
            new Regex(@"^(\d+)\.(\d+)$", RegexOptions.Compiled);

        /// <summary>
        /// version must not be null, because the normalisation below calls Contains on it.
        /// </summary>
        protected SpoItem(string name, string id, string url, string parentFolderId, string contentTypeId, IDictionary<string, object> properties, string version, string moderationStatus)
        {
            Name = name;
            Id = id;
            Properties = properties;
            ParentFolderId = parentFolderId;
            Url = url;
            ContentTypeId = contentTypeId;
            // Any version without a "." gets ".0" appended, so "3" becomes "3.0", while "2.5" is
            // kept as it is.
            Version = version.Contains(".") ? version : version + ".0";
            ModerationStatus = moderationStatus;
        }

        public string ModerationStatus { get; private set; }

        /// <summary>
        /// The "Created" and "Modified" properties as package times (UTC, "yyyy-MM-ddTHH:mm:ss");
        /// a value that is no date is written as it is.
        /// </summary>
        public string TimeCreated => GetPackageTime("Created");

        public string TimeLastModified => GetPackageTime("Modified");

        /// <summary>
        /// Gives null when there is no bag, no such key or a null value. A DateTime goes through
        /// ToUniversalTime first, so 10:00 local time at UTC+2 comes out as "T08:00:00".
        /// </summary>
        private string GetPackageTime(string propertyName)
        {
            if (Properties == null || !Properties.TryGetValue(propertyName, out object value) || value == null)
                return null;

            return value is DateTime date ? date.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss") : value.ToString();
        }
        public string Name { get; private set; }

        public string Id { get; private set; }

        public string Url { get; private set; }

        public string ParentFolderId { get; private set; }

        /// <summary>
        /// Tries "Author", "CreatedBy" and "Created_x0020_By" in order; the first key found
        /// decides, so a value there that is not an SpoUser gives null without trying later keys.
        /// Unlike the time getters, this throws when Properties is null.
        /// </summary>
        public SpoUser Author
        {
            get
            {
                object value;

                if (Properties.TryGetValue(nameof(Author), out value))
                    return value as SpoUser;

                if (Properties.TryGetValue("CreatedBy", out value))
                    return value as SpoUser;

                if (Properties.TryGetValue("Created_x0020_By", out value))
                    return value as SpoUser;

                if (Properties.TryGetValue("CreatedBy", out value))
                    return value as SpoUser;

                return null;
            }
        }


        /// <summary>
        /// Same lookup as Author, over "ModifiedBy", "Editor" and "Modified_x0020_By".
        /// </summary>
        public SpoUser ModifiedBy
        {
            get
            {
                object value;

                if (Properties.TryGetValue(nameof(ModifiedBy), out value))
                    return value as SpoUser;

                if (Properties.TryGetValue("Editor", out value))
                    return value as SpoUser;

                if (Properties.TryGetValue("Modified_x0020_By", out value))
                    return value as SpoUser;

                return null;
            }
        }

        public IDictionary<string, object> Properties { get; private set; }

        public string Version { get; private set; }

        /// <summary>
        /// Follows left links to the oldest version; returns this when nothing is older.
        /// </summary>
        private SpoItem LeftMostVersion
        {
            get
            {
                SpoItem leftMostVersion = this;
                while (leftMostVersion.LeftVersion != null)
                    leftMostVersion = leftMostVersion.LeftVersion;

                return leftMostVersion;
            }
        }

        /// <summary>
        /// Follows right links to the newest version, so every member of a chain gives the same
        /// result.
        /// </summary>
        public SpoItem LatestVersion
        {
            get
            {
                SpoItem latestVersion = this;
                while (latestVersion.RightVersion != null)
                    latestVersion = latestVersion.RightVersion;

                return latestVersion;
            }
        }

        /// <summary>
        /// LeftVersion points to the next older version and RightVersion to the next newer one;
        /// only AddVersion sets them, and it keeps each pair mirrored, which the walks above rely
        /// on.
        /// </summary>
        private SpoItem LeftVersion { get; set; }

        private SpoItem RightVersion { get; set; }

        /// <summary>
        /// Starts at the oldest member whichever member it is called on, and yields oldest to
        /// newest.
        /// </summary>
        public IEnumerable<SpoItem> Versions
        {
            get
            {
                SpoItem currentVersion = LeftMostVersion;

                while (currentVersion != null)
                {
                    yield return currentVersion;

                    currentVersion = currentVersion.RightVersion;
                }
            }
        }

        /// <summary>
        /// Newest to oldest, which is the order AddVersion needs.
        /// </summary>
        private IEnumerable<SpoItem> VersionsNewestToOldest
        {
            get
            {
                SpoItem currentVersion = LatestVersion;

                while (currentVersion != null)
                {
                    yield return currentVersion;

                    currentVersion = currentVersion.LeftVersion;
                }
            }
        }

        /// <summary>
        /// True for any item linked to another version, whether it sits at an end or in the middle.
        /// </summary>
        public bool HasVersions => LeftVersion != null || RightVersion != null;

        /// <summary>
        /// Returns 1 when the left version is higher, 2 when the right one is, 0 when equal; major
        /// is compared before minor as integers, so "1.10" beats "1.9" because 10 &gt; 9.
        /// </summary>
        private static int CompareVersionStrings(string leftVersion, string rightVersion)
        {
            int leftMajor, leftMinor, rightMajor, rightMinor;

            var leftMatches = VersionExpression.Match(leftVersion);
            int.TryParse(leftMatches.Groups[1].Value, out leftMajor);
            int.TryParse(leftMatches.Groups[2].Value, out leftMinor);

            var rightMatches = VersionExpression.Match(rightVersion);
            int.TryParse(rightMatches.Groups[1].Value, out rightMajor);
            int.TryParse(rightMatches.Groups[2].Value, out rightMinor);

            if (leftMajor > rightMajor) return 1;
            if (rightMajor > leftMajor) return 2;

            if (leftMinor > rightMinor) return 1;
            return rightMinor > leftMinor ? 2 : 0;
        }

        /// <summary>
        /// Walks newest to oldest and places the new item just right of the first version it
        /// strictly exceeds. For chain 1.0, 3.0 and new 2.0: 3.0 is not lower, 1.0 is, so 2.0 goes
        /// between them. Since the chain always contains this, the loop runs at least once. The new
        /// item should not already be linked elsewhere.
        /// </summary>
        public void AddVersion(SpoItem itemVersionToAdd)
        {
            SpoItem latestVersion = null;

            foreach (SpoItem existingItemVersion in VersionsNewestToOldest)
            {
                if (CompareVersionStrings(itemVersionToAdd.Version, existingItemVersion.Version) == 1)
                {
                    // Keep the old right neighbour so the new version can be spliced in before it.
                    latestVersion = existingItemVersion.RightVersion;

                    existingItemVersion.RightVersion = itemVersionToAdd;
                    itemVersionToAdd.LeftVersion = existingItemVersion;

                    if (latestVersion != null)
                    {
                        itemVersionToAdd.RightVersion = latestVersion;
                        latestVersion.LeftVersion = itemVersionToAdd;
                    }
                    return;
                }
                // Remember the member just passed; if no lower version turns up, this ends as the
                // oldest.
                latestVersion = existingItemVersion;
            }

            // The new version is not higher than any member (equal counts as not higher), so it
            // becomes the new oldest; an equal version thus lands left of its twin.
            latestVersion.LeftVersion = itemVersionToAdd;
            itemVersionToAdd.RightVersion = latestVersion;
        }

        public string ContentTypeId { get; private set; }

        /// <summary>
        /// propertyType is "Text" on every path. A missing bag or key returns null, while a key
        /// holding null returns an empty string via the last line.
        /// </summary>
        public string GetPropertyValue(string propertyName, Dictionary<SpoUser, string> usersToUserIndex, Dictionary<SpoGroup, string> groupsToGroupIndex, out string propertyType, bool isDataItem)
        {
            try
            {
                propertyType = "Text";

                if (Properties == null || !Properties.TryGetValue(propertyName, out object propertyValue))
                    return null;

                // Keys that start with "_" and "Keywords" use ";", all others ";#". An object
                // array {"a","b"} under another key gives "a;#b;#"; date arrays get the separator
                // on both sides as well.
                var separator = propertyName.StartsWith("_") || propertyName.Equals("Keywords") ? ";" : ";#";

                //if it's an array of dates
                if (propertyValue is DateTime[])
                    return separator + string.Join(separator, Array.ConvertAll((DateTime[])propertyValue, x => x.ToString("yyyy-MM-dd HH:mm:ss"))) + separator;
                //if it's an array of objects
                if (propertyValue is object[])
                {
                    //if it's a collection of users
                    if (propertyValue is SpoUser[] users)
                        return Utils.GenerateUsersExportValue(users, isDataItem).ToString();

                    // Reached only for arrays that are not user arrays: an SpoUser[] also counts
                    // as an object[] through array covariance, so it was caught just above.
                    return string.Join(separator, Array.ConvertAll((object[])propertyValue, x => x.ToString())) + separator;
                }

                //if it's a list of users or groups
                if (propertyValue is List<ISpoSecurityEntity> securityEntities)
                {
                    // A mixed list of users and groups uses the same export helper as a user
                    // array, after becoming an array.
                    propertyValue = Utils.GenerateUsersExportValue(securityEntities.ToArray(), isDataItem);
                    propertyValue = propertyValue.ToString();

                    return propertyValue.ToString();
                }

                //*** Converting DateTime to a formatted string
                if (propertyValue is DateTime dateTime)
                {
                    // Unlike TimeCreated, the date keeps its own kind without a UTC step and uses
                    // a space instead of "T"; the string then skips the user and group checks and
                    // reaches the final return.
                    propertyValue = dateTime.ToString("yyyy-MM-dd HH:mm:ss");
                }

                //*** Person
                if (propertyValue is SpoUser spoUser)
                {
                    propertyType = "Text";
                    // A user becomes its SpsId; on a data item id 7 becomes ";#7;#", or "7;#" for
                    // "AssignedTo", which is matched case-sensitively.
                    propertyValue = spoUser.SpsId;
                    if (isDataItem)
                    {
                        if (propertyName.Equals("AssignedTo", StringComparison.Ordinal))
                            propertyValue = propertyValue?.ToString() + ";#";
                        else
                            propertyValue = ";#" + propertyValue?.ToString() + ";#";

                        propertyType = "Text";
                    }
                }
                //*** Group
                else if (propertyValue is SpoGroup spoGroup)
                {
                    propertyType = "Text";
                    // A group becomes its bare SpsId, with no separators even on data items.
                    propertyValue = spoGroup.SpsId;
                }

                return (propertyValue != null ? propertyValue.ToString() : string.Empty);
            }
            catch (Exception ex) { throw ex; }
        }
    }
}
