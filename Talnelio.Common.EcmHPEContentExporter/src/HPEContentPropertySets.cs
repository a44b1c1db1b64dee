/*
 * Builds the fixed property schemas the exporter uses for servers, virtual folders, locations and
 * records, then extends the record schema with properties read from an XML file beside the
 * executable. InitializePropertySets must run before any of the four static sets is read. It
 * creates each set, registers three of them by name in a case-insensitive lookup, and last calls
 * the custom-metadata loader, which needs the record set to exist already. The loader only appends
 * to RecordPropertySet and logs warnings for most entries it skips or alters. It swallows any
 * failure, so a bad or missing config file never stops initialization.
 */
#region Namespace Directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using HP.HPTRIM.SDK;
using System.Xml;
using System.IO;

#endregion

namespace Talnelio.Common.EcmHPEContentExporter
{
    using EcmExporter;

    /// <summary>
    /// Summary description for HPEContentPropertySets
    /// </summary>
    /// <remarks>
    /// The functions in this file should be used to return all of the properties that are associated with
    /// your repository. These functions and any PropertySet's that you create should have a scope of
    /// private to your namespace or class. This ensures that there are no conflicts with other
    /// repositories.
    /// </remarks>
    public static class HPEContentPropertySets
    {
        #region All Defined PropertySets

        /// <summary>
        /// These are null until InitializePropertySets runs. Each call replaces all four with new
        /// instances, so references taken earlier keep pointing at the old sets.
        /// </summary>
        internal static PropertySet ServerPropertySet;
        internal static PropertySet RecordPropertySet;
        internal static PropertySet LocationPropertySet;
        internal static PropertySet VirtualFolderPropertySet;


        /// <summary>
        /// Rebuilds all four sets from scratch. The dictionary assignments use the indexer, so a
        /// second call overwrites the existing entries instead of throwing on duplicate keys, and
        /// the custom properties are read again into the new record set.
        /// </summary>
        internal static void InitializePropertySets()
        {
            // The server and virtual folder sets share the same four identifying properties and
            // both pass true as the third constructor argument, while the record and location sets
            // pass false.
            ServerPropertySet = new PropertySet("Server Properties", "Properties of a Server", true);
            ServerPropertySet.AddProperty(HPEContentProperties.Name);
            ServerPropertySet.AddProperty(HPEContentProperties.RecordTitle);
            ServerPropertySet.AddProperty(HPEContentProperties.ItemType);
            ServerPropertySet.AddProperty(HPEContentProperties.ID);

            // This is kept identical to the server set by hand: adding a property here does not
            // add it to the server set.
            VirtualFolderPropertySet = new PropertySet("Virtual Folder Properties", "Properties of a Virtual Folder", true);
            VirtualFolderPropertySet.AddProperty(HPEContentProperties.Name);
            VirtualFolderPropertySet.AddProperty(HPEContentProperties.RecordTitle);
            VirtualFolderPropertySet.AddProperty(HPEContentProperties.ItemType);
            VirtualFolderPropertySet.AddProperty(HPEContentProperties.ID);

            // The record set carries the full metadata list for each record. The custom loader
            // checks ids against this list, so a config entry whose id matches one of these is
            // skipped rather than added twice.
            RecordPropertySet = new PropertySet("Record Properties", "Properties of a Record", false);
            RecordPropertySet.AddProperty(HPEContentProperties.ID);
            RecordPropertySet.AddProperty(HPEContentProperties.Name);
            RecordPropertySet.AddProperty(HPEContentProperties.FileSizeProperty);
            RecordPropertySet.AddProperty(HPEContentProperties.ItemType);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordAccessionNumber);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordAssignee);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordAuthor);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordClassification);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordClassOfRecord);
            RecordPropertySet.AddProperty(HPEContentProperties.ConsignmentNumber);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordContainer);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordDateClosed);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordDateCreated);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordDateDue);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordDatePublished);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordDateReceived);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordEditor);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordExternalReference);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordLastActionDate);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordOwnerLocation);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordPriority);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordRecordType);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordJurisdictions);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordSeriesRecord);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordTitle);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordHistory);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordClient);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordAction);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordAttachedKeywords);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordAllContacts);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordAssigneeStatus);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordCheckedInBy);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordCreator);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordDateAssigned);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordDateFinalized);
            RecordPropertySet.AddProperty(HPEContentProperties.DateLastUpdated);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordDateModified);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordAccessControl);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordDateRegistered);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordAllParts);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordConversationId);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordContainerTitle);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordRequests);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordHomeLocation);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordMediaType);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordDateSuperseded);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordDocumentDetails);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordDocumentHash);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordDocumentLastAccessedDate);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordDocumentType);
            RecordPropertySet.AddProperty(HPEContentProperties.LastUpdatedBy);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordRootPartRecord);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordCurrentVersion);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordHasEmailAttachments);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordHomeLocationStatus);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordIsContainer);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordIsRootOfPartSeries);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordIsInPartSeries);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordLastPartRecord);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordLatestVersion);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordElinkedDocuments);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordNotes);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordOtherContact);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordMyAuthorizationComplete);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordMyReviewComments);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordMyReviewComplete);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordPrimaryContact);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordRelatedRecord);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordRelatedTo);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordRelatedRecs);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordRelatedRecsHTML);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordSuggestedFileName);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordRepresentative);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordRevisionCount);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordSecurityLocks);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordIsSigned);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordDocumentSize);
            RecordPropertySet.AddProperty(HPEContentProperties.LocationViewPaneId);
            RecordPropertySet.AddProperty(HPEContentProperties.Url);
            RecordPropertySet.AddProperty(HPEContentProperties.Uri);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordIsElectronic);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordExtension);
            RecordPropertySet.AddProperty(HPEContentProperties.ParentDocId);
            RecordPropertySet.AddProperty(HPEContentProperties.IsVersionDocument);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordMimeType);
            RecordPropertySet.AddProperty(HPEContentProperties.RecordESource);


            // Location uses the same four basic properties as the server set, but passes false as
            // the third argument.
            LocationPropertySet = new PropertySet("Location Properties", "Properties of a Location", false);
            LocationPropertySet.AddProperty(HPEContentProperties.Name);
            LocationPropertySet.AddProperty(HPEContentProperties.ID);
            LocationPropertySet.AddProperty(HPEContentProperties.RecordTitle);
            LocationPropertySet.AddProperty(HPEContentProperties.ItemType);

            // Only three sets are registered here, under keys matched without regard to case, so a
            // lookup of "server" or "SERVER" finds the server set. RecordPropertySet is not
            // entered in the dictionary and is reached through its field.
            AllPropertySets["Server"] = ServerPropertySet;
            AllPropertySets["Location"] = LocationPropertySet;
            AllPropertySets["VirtualFolder"] = VirtualFolderPropertySet;

            // This call must come after RecordPropertySet is created, because the loader queries
            // and extends that set. Run earlier, the null set would throw inside the loader's try
            // block and only a warning would be logged.
            AddCustomMetadataConfigPropertiesToRecordPropertySet();
        }

        /// <summary>
        /// Reads Property elements from CustomMetadataConfig.xml and appends each valid one to
        /// RecordPropertySet. An entry needs a non-empty id not already in the set and a non-empty
        /// type attribute. The title falls back to the id, and a type that is not a PropertyType
        /// name becomes ShortText. For example, &lt;Property id="Dept" type="Unknown"/&gt; is added
        /// as a ShortText property titled Dept, with two warnings logged.
        /// </summary>
        internal static void AddCustomMetadataConfigPropertiesToRecordPropertySet()
        {
            // One try wraps the whole loop, so an exception on any entry ends processing of the
            // rest. Entries added before it stay in the set, and only one warning is logged.
            try
            {
                XmlDocument propertiesDoc = new XmlDocument();
                // Application.StartupPath is the folder of the running executable, so the file is
                // looked up there whatever the current working directory is. A missing or
                // malformed file throws and lands in the catch below.
                propertiesDoc.Load(Path.Combine(Application.StartupPath, "CustomMetadataConfig.xml"));
                // This XPath is relative to the document node: it matches Property elements
                // directly under a root element named Properties. Any other root yields an empty
                // list, and nothing is added.
                XmlNodeList propertiesList = propertiesDoc.SelectNodes("Properties/Property");
                if (propertiesList != null)
                {
                    foreach (XmlNode property in propertiesList)
                    {
                        // Indexing Attributes returns null when the attribute is absent, so a
                        // missing id, title or type attribute is read as an empty string and
                        // handled like an empty attribute.
                        string id = property.Attributes["id"] != null ? property.Attributes["id"].Value : string.Empty;
                        // The duplicate check runs before the empty-id check, so an id that
                        // already exists in the set is skipped with a warning even if the rest of
                        // the entry is valid.
                        if (RecordPropertySet.GetPropertyById(id) != null)
                        {
                            Log.WriteLine(LogLevel.WARNING, "HPEContentExporter", "Property already in RecordPropertySet so skipping property '{0}'", id);
                            continue;
                        }
                        if (!string.IsNullOrEmpty(id))
                        {
                            string title = property.Attributes["title"] != null ? property.Attributes["title"].Value : string.Empty;
                            if (string.IsNullOrEmpty(title))
                            {
                                // Falling back to the id keeps every added property titled; the
                                // warning is logged but the entry still goes on to the type check.
                                title = id;
                                Log.WriteLine(LogLevel.WARNING, "HPEContentExporter", "Property Title is missing for " + id + ". Hence filled with id.");
                            }
                            string type = property.Attributes["type"] != null ? property.Attributes["type"].Value : string.Empty;
                            // An entry with no type attribute, or an empty one, is dropped without
                            // any log message, unlike the other skipped cases.
                            if (!string.IsNullOrEmpty(type))
                            {
                                PropertyType propertyType;
                                // The generic Enum.TryParse used here is case-sensitive, so
                                // "shorttext" fails and is added as ShortText through the else
                                // branch. A numeric string such as "7" parses successfully even if
                                // no member has that value.
                                if (Enum.TryParse(type, out propertyType))
                                {
                                    RecordPropertySet.AddProperty(new Property(id, title, propertyType));
                                }
                                else
                                {
                                    Log.WriteLine(LogLevel.WARNING, "HPEContentExporter", "Property '" + title + "' contain invalid Type.Property will be treated as ShortText.");
                                    RecordPropertySet.AddProperty(new Property(id, title, PropertyType.ShortText));
                                }
                            }
                        }
                        else
                        {
                            Log.WriteLine(LogLevel.WARNING, "HPEContentExporter", "Property Id is missing");
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The exception is discarded, so the log shows only this message and not which
                // entry or file error caused it.
                Log.WriteLine(LogLevel.WARNING, "HPEContentExporter", "Fail to add properties form custommetadataconfig");
            }
        }
        #endregion


        #region All PropertySets

        /// <summary>
        /// The field initializer runs before any static method of the class, so
        /// InitializePropertySets can write to this dictionary directly. The
        /// InvariantCultureIgnoreCase comparer makes key lookups ignore case.
        /// </summary>
        internal static Dictionary<string, PropertySet> AllPropertySets = new Dictionary<string, PropertySet>(StringComparer.InvariantCultureIgnoreCase);

    }
    #endregion
}
