/*
 * Builds the export property sets for each item kind and keeps them in static fields that every
 * caller shares. It also makes cloned "customized" copies of those sets, a separate filter set,
 * one set per task list, and extra properties read from an XML query file. InitializePropertySets
 * must run first. It fills the template fields and the AllPropertySets array, and
 * InitializeCustomPropertySets depends on that array's order when it clones each template and
 * hands the copies back to the Customized fields by index. GetPropertyListToBeExtractedFromDB
 * reads PropertyQueryList.xml from the startup directory and returns the validated document and
 * folder entries. AddDBPropertiesToPropertySets then turns the document entries into Property
 * objects on DocumentPropertySet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using Talnelio.Common.EcmExporter;
using PropertySet = Talnelio.Common.EcmExporter.PropertySet;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Xml.XPath;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    /// <summary>
    /// Initializes all the LiveLinkProperty sets
    /// </summary>
    internal static class LiveLinkPropertySets
    {
        /// <summary>
        /// Template sets, one per item kind, plus the filter set. Each is null until
        /// InitializePropertySets assigns it, and many LiveLinkProperties members are added to
        /// several of these sets at once.
        /// </summary>
        internal static PropertySet FolderPropertySet;
        internal static PropertySet DocumentPropertySet;
        internal static PropertySet TopicPropertySet;
        internal static PropertySet LinkPropertySet;
        internal static PropertySet AliasPropertySet;
        internal static PropertySet NewsPropertySet;
        internal static PropertySet BlogEntryPropertySet;
        internal static PropertySet FAQEntryPropertySet;
        internal static PropertySet MailPropertySet;
        internal static PropertySet GenerationPropertySet;
        /// <summary>
        /// FilterPropertySet is not part of AllPropertySets, so InitializeCustomPropertySets makes
        /// no customized clone of it.
        /// </summary>
        internal static PropertySet FilterPropertySet;

        /// <summary>
        /// Copies of the templates, assigned by InitializeCustomPropertySets from
        /// CustomizedLiveLinkPropertySets by position. They stay null until that method runs.
        /// </summary>
        internal static PropertySet CustomizedDocumentPropertySet;
        internal static PropertySet CustomizedTopicPropertySet;
        internal static PropertySet CustomizedFolderPropertySet;
        internal static PropertySet CustomizedLinkPropertySet;
        internal static PropertySet CustomizedAliasPropertySet;
        internal static PropertySet CustomizedNewsPropertySet;
        internal static PropertySet CustomizedBlogEntryPropertySet;
        internal static PropertySet CustomizedFAQEntryPropertySet;
        internal static PropertySet CustomizedMailPropertySet;
        internal static PropertySet CustomizedGenerationPropertySet;
        /// <summary>
        /// Holds one clone per entry of AllPropertySets in the same order, so index i is the copy
        /// of AllPropertySets[i].
        /// </summary>
        internal static List<PropertySet> CustomizedLiveLinkPropertySets;
        /// <summary>
        /// Ten item-kind templates in a fixed order: Document, Topic, Folder, Link, Alias, News,
        /// BlogEntry, FAQEntry, Mail, Generation. InitializeCustomPropertySets maps the clones back
        /// to fields by these positions.
        /// </summary>
        internal static PropertySet[] AllPropertySets;

        /// <summary>
        /// Initializes all the property sets
        /// </summary>
        internal static void InitializePropertySets()
        {
            // Document template. As in every set built here, Title is added first, so it is
            // already a member when it is later chosen as DisplayNameProperty. Among the sets in
            // this method, only this one carries Filename, VersionId, VersionCreatedDate,
            // LastVersionDate, LastVersionYear and RenditionOf.
            DocumentPropertySet = new PropertySet("Document Properties", "Properties of a document", false);
            DocumentPropertySet.AddProperty(LiveLinkProperties.TitleProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.FilenameProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.ItemTypeProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.ItemTypeTextProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.ModifiedProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.VersionCreatedDateProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.CreatedProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.IdProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.VersionIdProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.VersionNumberProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.VolIdProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.DownloadUrlProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.CreatedByProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.ModifiedByProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.DescriptionProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.DescriptionHTMLProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.OwnedByProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.OrderingProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.AttachmentsProperty);
            // Title was added at the top of this set, so the display property chosen here is
            // already one of its members.
            DocumentPropertySet.DisplayNameProperty = LiveLinkProperties.TitleProperty;
            DocumentPropertySet.AddProperty(LiveLinkProperties.FileSizeProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.ParentFolderNameProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.FolderPathProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.CategoryProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.CategoriesProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.AuditTrailProperty);
            DocumentPropertySet.AddProperty(LiveLinkProperties.LastVersionDate);
            DocumentPropertySet.AddProperty(LiveLinkProperties.LastVersionYear);
            DocumentPropertySet.AddProperty(LiveLinkProperties.RenditionOf);
            
            

            // Discussion topic template. Unlike Document it carries Content, and it has no
            // Category, Categories or AuditTrail entry.
            TopicPropertySet = new PropertySet("Discussion Properties", "Properties of a discussion topic", false);
            TopicPropertySet.AddProperty(LiveLinkProperties.TitleProperty);
            TopicPropertySet.AddProperty(LiveLinkProperties.ItemTypeProperty);
            TopicPropertySet.AddProperty(LiveLinkProperties.ItemTypeTextProperty);
            TopicPropertySet.AddProperty(LiveLinkProperties.ModifiedProperty);
            TopicPropertySet.AddProperty(LiveLinkProperties.CreatedProperty);
            TopicPropertySet.AddProperty(LiveLinkProperties.IdProperty);
            TopicPropertySet.AddProperty(LiveLinkProperties.VolIdProperty);
            TopicPropertySet.AddProperty(LiveLinkProperties.DownloadUrlProperty);
            TopicPropertySet.AddProperty(LiveLinkProperties.FileSizeProperty);
            TopicPropertySet.AddProperty(LiveLinkProperties.CreatedByProperty);
            TopicPropertySet.AddProperty(LiveLinkProperties.ContentProperty);           
            TopicPropertySet.AddProperty(LiveLinkProperties.DescriptionProperty);
            TopicPropertySet.AddProperty(LiveLinkProperties.DescriptionHTMLProperty);
            TopicPropertySet.AddProperty(LiveLinkProperties.OwnedByProperty);
            TopicPropertySet.DisplayNameProperty = LiveLinkProperties.TitleProperty;
            TopicPropertySet.AddProperty(LiveLinkProperties.AttachmentsProperty);
            TopicPropertySet.AddProperty(LiveLinkProperties.ParentFolderNameProperty);
            TopicPropertySet.AddProperty(LiveLinkProperties.FolderPathProperty);
            TopicPropertySet.AddProperty(LiveLinkProperties.OrderingProperty);

            
            // URL item template. It is the only set here with OriginalUrlProperty next to
            // UrlProperty, and it has no OriginDataID.
            LinkPropertySet = new PropertySet("Link Properties", "Properties of a URL item", false);
            LinkPropertySet.AddProperty(LiveLinkProperties.TitleProperty);
            LinkPropertySet.AddProperty(LiveLinkProperties.ItemTypeProperty);
            LinkPropertySet.AddProperty(LiveLinkProperties.ItemTypeTextProperty);
            LinkPropertySet.AddProperty(LiveLinkProperties.ModifiedProperty);
            LinkPropertySet.AddProperty(LiveLinkProperties.CreatedProperty);
            LinkPropertySet.AddProperty(LiveLinkProperties.IdProperty);
            LinkPropertySet.AddProperty(LiveLinkProperties.VolIdProperty);
            LinkPropertySet.AddProperty(LiveLinkProperties.CreatedByProperty);
            LinkPropertySet.AddProperty(LiveLinkProperties.UrlProperty);
            LinkPropertySet.AddProperty(LiveLinkProperties.OriginalUrlProperty);
            LinkPropertySet.AddProperty(LiveLinkProperties.DescriptionProperty);
            LinkPropertySet.AddProperty(LiveLinkProperties.DescriptionHTMLProperty);
            LinkPropertySet.AddProperty(LiveLinkProperties.OwnedByProperty);
            LinkPropertySet.AddProperty(LiveLinkProperties.DownloadUrlProperty);
            LinkPropertySet.AddProperty(LiveLinkProperties.VersionNumberProperty);
            LinkPropertySet.AddProperty(LiveLinkProperties.AttachmentsProperty);
            LinkPropertySet.AddProperty(LiveLinkProperties.ParentFolderNameProperty);
            LinkPropertySet.AddProperty(LiveLinkProperties.FolderPathProperty);            
            LinkPropertySet.DisplayNameProperty = LiveLinkProperties.TitleProperty;
            LinkPropertySet.AddProperty(LiveLinkProperties.CategoryProperty);
            LinkPropertySet.AddProperty(LiveLinkProperties.FileSizeProperty);
            LinkPropertySet.AddProperty(LiveLinkProperties.OrderingProperty);
            LinkPropertySet.AddProperty(LiveLinkProperties.CategoriesProperty);
            LinkPropertySet.AddProperty(LiveLinkProperties.AuditTrailProperty);

            // Alias template, with OriginDataID added. GenerationPropertySet below adds exactly
            // the same properties in the same order; only the name and description strings differ.
            AliasPropertySet = new PropertySet("AliasProperties", "Properties of an Alias item", false);
            AliasPropertySet.AddProperty(LiveLinkProperties.TitleProperty);
            AliasPropertySet.AddProperty(LiveLinkProperties.ItemTypeProperty);
            AliasPropertySet.AddProperty(LiveLinkProperties.ItemTypeTextProperty);
            AliasPropertySet.AddProperty(LiveLinkProperties.ModifiedProperty);
            AliasPropertySet.AddProperty(LiveLinkProperties.CreatedProperty);
            AliasPropertySet.AddProperty(LiveLinkProperties.IdProperty);
            AliasPropertySet.AddProperty(LiveLinkProperties.VolIdProperty);
            AliasPropertySet.AddProperty(LiveLinkProperties.CreatedByProperty);
            AliasPropertySet.AddProperty(LiveLinkProperties.UrlProperty);
            AliasPropertySet.AddProperty(LiveLinkProperties.DescriptionProperty);
            AliasPropertySet.AddProperty(LiveLinkProperties.DescriptionHTMLProperty);
            AliasPropertySet.AddProperty(LiveLinkProperties.OwnedByProperty);
            AliasPropertySet.AddProperty(LiveLinkProperties.OriginDataID);
            AliasPropertySet.AddProperty(LiveLinkProperties.DownloadUrlProperty);
            AliasPropertySet.AddProperty(LiveLinkProperties.VersionNumberProperty);
            AliasPropertySet.AddProperty(LiveLinkProperties.AttachmentsProperty);
            AliasPropertySet.AddProperty(LiveLinkProperties.ParentFolderNameProperty);
            AliasPropertySet.AddProperty(LiveLinkProperties.FolderPathProperty);
            AliasPropertySet.DisplayNameProperty = LiveLinkProperties.TitleProperty;
            AliasPropertySet.AddProperty(LiveLinkProperties.CategoryProperty);
            AliasPropertySet.AddProperty(LiveLinkProperties.FileSizeProperty);
            AliasPropertySet.AddProperty(LiveLinkProperties.OrderingProperty);
            AliasPropertySet.AddProperty(LiveLinkProperties.CategoriesProperty);
            AliasPropertySet.AddProperty(LiveLinkProperties.AuditTrailProperty);



            // Same content and order as AliasPropertySet above, so the two sets hold identical
            // property lists.
            GenerationPropertySet = new PropertySet("GenerationProperties", "Properties of an Generation item", false);
            GenerationPropertySet.AddProperty(LiveLinkProperties.TitleProperty);
            GenerationPropertySet.AddProperty(LiveLinkProperties.ItemTypeProperty);
            GenerationPropertySet.AddProperty(LiveLinkProperties.ItemTypeTextProperty);
            GenerationPropertySet.AddProperty(LiveLinkProperties.ModifiedProperty);
            GenerationPropertySet.AddProperty(LiveLinkProperties.CreatedProperty);
            GenerationPropertySet.AddProperty(LiveLinkProperties.IdProperty);
            GenerationPropertySet.AddProperty(LiveLinkProperties.VolIdProperty);
            GenerationPropertySet.AddProperty(LiveLinkProperties.CreatedByProperty);
            GenerationPropertySet.AddProperty(LiveLinkProperties.UrlProperty);
            GenerationPropertySet.AddProperty(LiveLinkProperties.DescriptionProperty);
            GenerationPropertySet.AddProperty(LiveLinkProperties.DescriptionHTMLProperty);
            GenerationPropertySet.AddProperty(LiveLinkProperties.OwnedByProperty);
            GenerationPropertySet.AddProperty(LiveLinkProperties.OriginDataID);
            GenerationPropertySet.AddProperty(LiveLinkProperties.DownloadUrlProperty);
            GenerationPropertySet.AddProperty(LiveLinkProperties.VersionNumberProperty);
            GenerationPropertySet.AddProperty(LiveLinkProperties.AttachmentsProperty);
            GenerationPropertySet.AddProperty(LiveLinkProperties.ParentFolderNameProperty);
            GenerationPropertySet.AddProperty(LiveLinkProperties.FolderPathProperty);
            GenerationPropertySet.DisplayNameProperty = LiveLinkProperties.TitleProperty;
            GenerationPropertySet.AddProperty(LiveLinkProperties.CategoryProperty);
            GenerationPropertySet.AddProperty(LiveLinkProperties.FileSizeProperty);
            GenerationPropertySet.AddProperty(LiveLinkProperties.OrderingProperty);
            GenerationPropertySet.AddProperty(LiveLinkProperties.CategoriesProperty);
            GenerationPropertySet.AddProperty(LiveLinkProperties.AuditTrailProperty);



            // News template. It is the only set built here with Headline, Story, DateEffective,
            // DateExpiration and Image. It shares LiveLinkAttachmentProperty and CommentsProperty
            // with the task list set, and it has no FileSize or DownloadUrl.
            NewsPropertySet = new PropertySet("News Properties", "Properties of a news item", false);
            NewsPropertySet.AddProperty(LiveLinkProperties.TitleProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.ItemTypeProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.ItemTypeTextProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.ModifiedProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.CreatedProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.IdProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.VolIdProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.CreatedByProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.CommentsProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.DateEffectiveProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.DateExpirationProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.HeadlineProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.StoryProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.DescriptionProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.DescriptionHTMLProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.OwnedByProperty);
            NewsPropertySet.DisplayNameProperty = LiveLinkProperties.TitleProperty;
            NewsPropertySet.AddProperty(LiveLinkProperties.AttachmentsProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.LiveLinkAttachmentProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.ImageProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.ParentFolderNameProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.FolderPathProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.CategoryProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.OrderingProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.CategoriesProperty);
            NewsPropertySet.AddProperty(LiveLinkProperties.AuditTrailProperty);



            // Blog entry template. It carries BlogPublished and Content but has no Description or
            // DescriptionHTML.
            BlogEntryPropertySet = new PropertySet("Blog Entry Properties", "Properties of a blog entry item", false);
            BlogEntryPropertySet.AddProperty(LiveLinkProperties.TitleProperty);
            BlogEntryPropertySet.AddProperty(LiveLinkProperties.ItemTypeProperty);
            BlogEntryPropertySet.AddProperty(LiveLinkProperties.ItemTypeTextProperty);
            BlogEntryPropertySet.AddProperty(LiveLinkProperties.ModifiedProperty);
            BlogEntryPropertySet.AddProperty(LiveLinkProperties.CreatedProperty);
            BlogEntryPropertySet.AddProperty(LiveLinkProperties.IdProperty);
            BlogEntryPropertySet.AddProperty(LiveLinkProperties.VolIdProperty);
            BlogEntryPropertySet.AddProperty(LiveLinkProperties.CreatedByProperty);
            BlogEntryPropertySet.AddProperty(LiveLinkProperties.OwnedByProperty);
            BlogEntryPropertySet.AddProperty(LiveLinkProperties.AttachmentsProperty);
            BlogEntryPropertySet.AddProperty(LiveLinkProperties.BlogPublishedProperty);            
            BlogEntryPropertySet.AddProperty(LiveLinkProperties.ContentProperty);            
            BlogEntryPropertySet.AddProperty(LiveLinkProperties.ParentFolderNameProperty);
            BlogEntryPropertySet.AddProperty(LiveLinkProperties.FolderPathProperty);
            BlogEntryPropertySet.DisplayNameProperty = LiveLinkProperties.TitleProperty;
            BlogEntryPropertySet.AddProperty(LiveLinkProperties.CategoryProperty);
            BlogEntryPropertySet.AddProperty(LiveLinkProperties.OrderingProperty);
            BlogEntryPropertySet.AddProperty(LiveLinkProperties.CategoriesProperty);
            BlogEntryPropertySet.AddProperty(LiveLinkProperties.AuditTrailProperty);



            // FAQ entry template. AnswerProperty appears only here, and, as with the blog and mail
            // sets, Description and DescriptionHTML are absent.
            FAQEntryPropertySet = new PropertySet("FAQ Entry Properties", "Properties of an FAQ entry item", false);
            FAQEntryPropertySet.AddProperty(LiveLinkProperties.TitleProperty);
            FAQEntryPropertySet.AddProperty(LiveLinkProperties.ItemTypeProperty);
            FAQEntryPropertySet.AddProperty(LiveLinkProperties.ItemTypeTextProperty);
            FAQEntryPropertySet.AddProperty(LiveLinkProperties.ModifiedProperty);
            FAQEntryPropertySet.AddProperty(LiveLinkProperties.CreatedProperty);
            FAQEntryPropertySet.AddProperty(LiveLinkProperties.IdProperty);
            FAQEntryPropertySet.AddProperty(LiveLinkProperties.VolIdProperty);
            FAQEntryPropertySet.AddProperty(LiveLinkProperties.CreatedByProperty);
            FAQEntryPropertySet.AddProperty(LiveLinkProperties.OwnedByProperty);
            FAQEntryPropertySet.AddProperty(LiveLinkProperties.AttachmentsProperty);
            FAQEntryPropertySet.AddProperty(LiveLinkProperties.AnswerProperty);           
            FAQEntryPropertySet.AddProperty(LiveLinkProperties.ParentFolderNameProperty);
            FAQEntryPropertySet.AddProperty(LiveLinkProperties.FolderPathProperty);
            FAQEntryPropertySet.DisplayNameProperty = LiveLinkProperties.TitleProperty;
            FAQEntryPropertySet.AddProperty(LiveLinkProperties.CategoryProperty);
            FAQEntryPropertySet.AddProperty(LiveLinkProperties.OrderingProperty);
            FAQEntryPropertySet.AddProperty(LiveLinkProperties.CategoriesProperty);
            FAQEntryPropertySet.AddProperty(LiveLinkProperties.AuditTrailProperty);



            // Mail template. ToProperty appears only here, and Description and DescriptionHTML are
            // absent.
            MailPropertySet = new PropertySet("Mail Properties", "Properties of a mail item", false);
            MailPropertySet.AddProperty(LiveLinkProperties.TitleProperty);
            MailPropertySet.AddProperty(LiveLinkProperties.ItemTypeProperty);
            MailPropertySet.AddProperty(LiveLinkProperties.ItemTypeTextProperty);
            MailPropertySet.AddProperty(LiveLinkProperties.ModifiedProperty);
            MailPropertySet.AddProperty(LiveLinkProperties.CreatedProperty);
            MailPropertySet.AddProperty(LiveLinkProperties.IdProperty);
            MailPropertySet.AddProperty(LiveLinkProperties.VolIdProperty);
            MailPropertySet.AddProperty(LiveLinkProperties.CreatedByProperty);
            MailPropertySet.AddProperty(LiveLinkProperties.OwnedByProperty);
            MailPropertySet.AddProperty(LiveLinkProperties.AttachmentsProperty);
            MailPropertySet.AddProperty(LiveLinkProperties.ToProperty);
            MailPropertySet.AddProperty(LiveLinkProperties.ContentProperty);            
            MailPropertySet.AddProperty(LiveLinkProperties.ParentFolderNameProperty);
            MailPropertySet.AddProperty(LiveLinkProperties.FolderPathProperty);
            MailPropertySet.DisplayNameProperty = LiveLinkProperties.TitleProperty;
            MailPropertySet.AddProperty(LiveLinkProperties.CategoryProperty);
            MailPropertySet.AddProperty(LiveLinkProperties.OrderingProperty);
            MailPropertySet.AddProperty(LiveLinkProperties.CategoriesProperty);
            MailPropertySet.AddProperty(LiveLinkProperties.AuditTrailProperty);
            

            // Folder template. It is the only set in this class that passes true as the third
            // constructor argument. It omits FileSize, DownloadUrl, Attachments, ParentFolderName
            // and FolderPath, which most item sets carry.
            FolderPropertySet = new PropertySet("Folder Properties", "Properties of a folder", true);
            FolderPropertySet.AddProperty(LiveLinkProperties.TitleProperty);
            FolderPropertySet.AddProperty(LiveLinkProperties.IdProperty);
            FolderPropertySet.AddProperty(LiveLinkProperties.VolIdProperty);
            FolderPropertySet.AddProperty(LiveLinkProperties.ItemTypeProperty);
            FolderPropertySet.AddProperty(LiveLinkProperties.ItemTypeTextProperty);
            FolderPropertySet.AddProperty(LiveLinkProperties.DescriptionProperty);
            FolderPropertySet.AddProperty(LiveLinkProperties.DescriptionHTMLProperty);
            FolderPropertySet.AddProperty(LiveLinkProperties.OwnedByProperty);
            FolderPropertySet.AddProperty(LiveLinkProperties.CreatedProperty);
            FolderPropertySet.AddProperty(LiveLinkProperties.CreatedByProperty);
            FolderPropertySet.AddProperty(LiveLinkProperties.ModifiedProperty);
            FolderPropertySet.AddProperty(LiveLinkProperties.AuditTrailProperty);
            FolderPropertySet.DisplayNameProperty = LiveLinkProperties.TitleProperty;
            FolderPropertySet.AddProperty(LiveLinkProperties.OrderingProperty);
            FolderPropertySet.AddProperty(LiveLinkProperties.CategoriesProperty);
            FolderPropertySet.AddProperty(LiveLinkProperties.CategoryProperty);

            // The filter and task list sets are not listed, so no customized copies of them are
            // made. Reordering this array changes which clone each Customized field receives in
            // InitializeCustomPropertySets.
            AllPropertySets = new[]
			{
				DocumentPropertySet, TopicPropertySet, FolderPropertySet, LinkPropertySet, AliasPropertySet, NewsPropertySet,
				BlogEntryPropertySet, FAQEntryPropertySet, MailPropertySet, GenerationPropertySet
			};


            //this filter propertyset contains the list of properties that are valid for filtering items
            FilterPropertySet = new PropertySet("filter", "Filter", false);
            // Includes LastVersionDate and LastVersionYear, which among the item templates only
            // DocumentPropertySet carries. It also includes FileSize, which the folder, news,
            // blog, FAQ and mail sets lack.
            FilterPropertySet.AddProperty(LiveLinkProperties.ModifiedProperty);
            FilterPropertySet.AddProperty(LiveLinkProperties.CreatedProperty);
            FilterPropertySet.AddProperty(LiveLinkProperties.CreatedByProperty);
            FilterPropertySet.AddProperty(LiveLinkProperties.TitleProperty);
            FilterPropertySet.AddProperty(LiveLinkProperties.OwnedByProperty);
            FilterPropertySet.AddProperty(LiveLinkProperties.IdProperty);
            FilterPropertySet.AddProperty(LiveLinkProperties.ItemTypeProperty);
            FilterPropertySet.AddProperty(LiveLinkProperties.ItemTypeTextProperty);
            FilterPropertySet.AddProperty(LiveLinkProperties.DescriptionProperty);
            FilterPropertySet.AddProperty(LiveLinkProperties.FileSizeProperty);
            FilterPropertySet.AddProperty(LiveLinkProperties.CategoryProperty);
            FilterPropertySet.AddProperty(LiveLinkProperties.LastVersionDate);
            FilterPropertySet.AddProperty(LiveLinkProperties.LastVersionYear);
            
        }

        /// <summary>
        /// initializes customized property sets
        /// </summary>
        internal static void InitializeCustomPropertySets()
        {

            // Requires InitializePropertySets to have run: with AllPropertySets still null,
            // reading Length throws NullReferenceException. Capacity is the array length, ten.
            // Each call replaces the list and every Customized field with fresh clones, so the
            // previous copies are no longer referenced here.
            CustomizedLiveLinkPropertySets = new List<PropertySet>(AllPropertySets.Length);

            for (int i = 0; i < AllPropertySets.Length; i++)
            {
                // Clone returns object, so its result is cast back to PropertySet. Appending in
                // loop order keeps list index equal to i, which the assignments below depend on.
                CustomizedLiveLinkPropertySets.Add((PropertySet)AllPropertySets[i].Clone());
            }

            // Indexes follow the order of AllPropertySets: 0 is Document, 2 is Folder, 9 is
            // Generation, and so on.
            CustomizedDocumentPropertySet = CustomizedLiveLinkPropertySets[0];
            CustomizedTopicPropertySet = CustomizedLiveLinkPropertySets[1];
            CustomizedFolderPropertySet = CustomizedLiveLinkPropertySets[2];
            CustomizedLinkPropertySet = CustomizedLiveLinkPropertySets[3];
            CustomizedAliasPropertySet = CustomizedLiveLinkPropertySets[4];
            CustomizedNewsPropertySet = CustomizedLiveLinkPropertySets[5];
            CustomizedBlogEntryPropertySet = CustomizedLiveLinkPropertySets[6];
            CustomizedFAQEntryPropertySet = CustomizedLiveLinkPropertySets[7];
            CustomizedMailPropertySet = CustomizedLiveLinkPropertySets[8];
            CustomizedGenerationPropertySet = CustomizedLiveLinkPropertySets[9];
        }

        /// <summary>
        /// Turns each Document entry from GetPropertyListToBeExtractedFromDB into a Property and
        /// appends it to DocumentPropertySet. Folder entries are skipped, so their
        /// EquivalentProperty is left as it was. DocumentPropertySet must already exist from
        /// InitializePropertySets. The customized clones are not touched, so entries added after
        /// InitializeCustomPropertySets do not reach CustomizedDocumentPropertySet through this
        /// method.
        /// </summary>
        internal static void AddDBPropertiesToPropertySets(List<PropertyToBeExtractedFromDB> properties)
        {
            try
            {
                List<PropertyToBeExtractedFromDB> filteredProperties;
                // FindAll compares ItemType exactly with typeof(Document), so entries tagged
                // typeof(Folder) are left out. An empty list gives no iterations, and a null list
                // throws NullReferenceException here, which the catch rethrows.
                filteredProperties = properties.FindAll(s => s.ItemType == typeof(Document));
                foreach (PropertyToBeExtractedFromDB propertyToBeExtractedFromDB in filteredProperties)
                {

                    // The Property takes the entry's Id, display name and data type. DataType was
                    // mapped from the XML Type attribute; for example "int" gives
                    // PropertyType.Integer.
                    Property property = new Property(propertyToBeExtractedFromDB.Id,
                        propertyToBeExtractedFromDB.DisplayName,
                        propertyToBeExtractedFromDB.DataType);
                    DocumentPropertySet.AddProperty(property);
                    // Stores the new Property on the entry, so code holding the entry can reach
                    // the member it produced in DocumentPropertySet.
                    propertyToBeExtractedFromDB.EquivalentProperty = property;
                }
            }
            catch (Exception)
            {
                // throw without an operand rethrows the same exception with its original stack
                // trace, so callers see the failure unchanged.
                throw;
            }
        }


        /// <summary>
        /// Reads PropertyQueryList.xml from the application's startup directory and returns the
        /// valid entries for documents, followed by those for folders. logName is passed through to
        /// every warning written for a skipped or partly invalid element.
        /// </summary>
        internal static List<PropertyToBeExtractedFromDB> GetPropertyListToBeExtractedFromDB(string logName)
        {
            try
            {
                List<PropertyToBeExtractedFromDB> properties = new List<PropertyToBeExtractedFromDB>();
                XmlDocument xmlDocument = new XmlDocument();
                // A missing or malformed file makes Load throw, and the exception reaches the
                // caller through the rethrow below.
                xmlDocument.Load(Path.Combine(Application.StartupPath, "PropertyQueryList.xml"));

                // The XPath is absolute from the document root, so the root element must be
                // PropertyQueryList. If a section is absent, SelectSingleNode returns null and
                // that item type contributes no entries.
                XmlNode document = xmlDocument.DocumentElement.SelectSingleNode("/PropertyQueryList/Document");
                properties.AddRange(GetPropertiesForItemType(document, typeof(Document), logName));
                XmlNode folder = xmlDocument.DocumentElement.SelectSingleNode("/PropertyQueryList/Folder");
                properties.AddRange(GetPropertiesForItemType(folder, typeof(Folder), logName));
                // Document entries come first, then folder entries, each in file order.
                return properties;
            }
            catch (Exception)
            {
                // Load and XPath failures, such as a missing file, propagate to the caller
                // unchanged.
                throw;
            }
        }

        /// <summary>
        /// Validates each Property child of one section and builds an entry for every element that
        /// passes. Rejected elements are logged as warnings and skipped rather than thrown. The
        /// checks run in a fixed order: display name, Type, query text, then the Type value. An
        /// element with several problems therefore gets only the first matching warning.
        /// </summary>
        private static List<PropertyToBeExtractedFromDB> GetPropertiesForItemType(XmlNode itemTypeNode, Type itemType,
            string logName)
        {
            try
            {
                List<PropertyToBeExtractedFromDB> properties = new List<PropertyToBeExtractedFromDB>();
                // A null section, meaning it was missing from the file, yields an empty list.
                if (itemTypeNode != null)
                {
                    // This is a relative XPath, so only direct Property child elements are
                    // selected; Property elements nested deeper are not.
                    XmlNodeList propertyNodes = itemTypeNode.SelectNodes("Property");
                    if (propertyNodes != null)
                    {
                        foreach (XmlNode property in propertyNodes)
                        {
                            // The DisplayName, Type and AddOnFilter attributes are read through
                            // .Value with no presence check, so each Property element is expected
                            // to carry all three. The empty checks cover attributes that are
                            // present but blank.
                            string displayName = property.Attributes["DisplayName"].Value;
                            if (!string.IsNullOrEmpty(displayName))
                            {
                                string type = property.Attributes["Type"].Value;
                                if (!string.IsNullOrEmpty(type))
                                {
                                    // InnerText joins the text of the element and all its
                                    // descendants. Surrounding whitespace is trimmed, so a query
                                    // made only of whitespace counts as empty and takes the
                                    // empty-query warning.
                                    string query = property.InnerText.Trim();
                                    if (!string.IsNullOrEmpty(query))
                                    {
                                        bool error = false;
                                        // ShortText is only a starting value. Each valid case
                                        // overwrites it, and in the default case it goes unused
                                        // because error is set.
                                        PropertyType propertyType = PropertyType.ShortText;
                                        // The match ignores case, so "Date", "DATE" and "date" all
                                        // map to PropertyType.DateOnly. Any value outside date, bool,
                                        // int and string sets error, and the property is dropped
                                        // with a warning.
                                        switch (type.ToLower().ToString(CultureInfo.InvariantCulture))
                                        {
                                            case "date":
                                                propertyType = PropertyType.DateOnly;
                                                break;
                                            case "bool":
                                                propertyType = PropertyType.Boolean;
                                                break;
                                            case "int":
                                                propertyType = PropertyType.Integer;
                                                break;
                                            case "string":
                                                propertyType = PropertyType.ShortText;
                                                break;
                                            default:
                                                error = true;
                                                break;
                                        }
                                        if (!error)
                                        {
                                            // bool.TryParse accepts "true" or "false" in any
                                            // letter case and sets addOnFilter to false on
                                            // failure. For example, AddOnFilter="yes" logs a
                                            // warning, but the property is still added with
                                            // AddOnFilter false.
                                            bool addOnFilter = false;
                                            if (
                                                !bool.TryParse(property.Attributes["AddOnFilter"].Value,
                                                    out addOnFilter))
                                            {
                                                Log.WriteLine(LogLevel.Warning, logName,
                                                    "Property '" + displayName + "' of item Type '" + itemType +
                                                    "' contain invalid 'AddOnFilter' value.");
                                            }
                                            // EquivalentProperty is not set here;
                                            // AddDBPropertiesToPropertySets fills it later for
                                            // Document entries. Only the stored display name is
                                            // trimmed, and the warnings above print it as read. A
                                            // display name of only spaces passes the empty check
                                            // and is stored as an empty string.
                                            properties.Add(new PropertyToBeExtractedFromDB
                                            {
                                                AddOnFilter = addOnFilter,
                                                DataType = propertyType,
                                                DisplayName = displayName.Trim(),
                                                Query = query,
                                                ItemType = itemType
                                            });
                                        }
                                        else
                                        {
                                            // Reached when Type is non-empty but matches none of
                                            // date, bool, int or string; for example "datetime"
                                            // lands here.
                                            Log.WriteLine(LogLevel.Warning, logName,
                                                "Property '" + displayName + "' of item Type '" + itemType +
                                                "' contain invalid Type.");
                                        }
                                    }
                                    else
                                    {
                                        Log.WriteLine(LogLevel.Warning, logName,
                                            "Property '" + displayName + "' of item Type '" + itemType +
                                            "' contain empty Query.");
                                    }
                                }
                                else
                                {
                                    Log.WriteLine(LogLevel.Warning, logName,
                                        "Property '" + displayName + "' of item Type '" + itemType + "' contain empty Type.");

                                }

                            }
                            else
                            {
                                // The message names only the item type because there is no display
                                // name to report.
                                Log.WriteLine(LogLevel.Warning, logName,
                                    "Property contain empty display name for item Type '" + itemType + "'.");
                            }

                        }
                    }
                }

                // Empty when the section is missing, has no Property children, or every child was
                // rejected.
                return properties;
            }
            catch (Exception)
            {
                // Any exception, for example from reading .Value on a missing attribute, is
                // rethrown unchanged to GetPropertyListToBeExtractedFromDB.
                throw;
            }
        }


        /// <summary>
        /// Creates the property set of a tasklist
        /// </summary>
        /// <param name="taskListName"> Tasklist name</param>
        /// <param name="taskListId">Tasklist ID</param>
        /// <returns>PropertySet</returns>
        internal static PropertySet GetTaskListPropertySet(string taskListName, string taskListId)
        {

            // Builds a new set on every call. Nothing here stores it in a field or in
            // AllPropertySets, so no customized clone is made for it. The name combines both
            // arguments: taskListName "Releases" with taskListId "57" gives "Releases Properties
            // (57)". Title is added first and then chosen as the display property, as in the
            // templates.
            PropertySet taskListPropertySet = new PropertySet(taskListName + " Properties (" + taskListId + ")", "Properties of a task", false);
            taskListPropertySet.AddProperty(LiveLinkProperties.TitleProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.ItemTypeProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.ItemTypeTextProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.ModifiedProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.CreatedProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.VersionCreatedDateProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.IdProperty);

            taskListPropertySet.AddProperty(LiveLinkProperties.VolIdProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.CreatedByProperty);
            // AssignedTo, Priority, Status, Instructions, the three task dates, IsMilestone and
            // TasksCount appear in no other set in this class.
            taskListPropertySet.AddProperty(LiveLinkProperties.AssignedToProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.PriorityProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.StatusProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.CommentsProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.InstructionsProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.DateDueProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.DateStartProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.DateCompleteProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.IsMilestoneProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.TasksCountProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.DescriptionProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.DescriptionHTMLProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.OwnedByProperty);
            taskListPropertySet.DisplayNameProperty = LiveLinkProperties.TitleProperty;
            taskListPropertySet.AddProperty(LiveLinkProperties.AttachmentsProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.LiveLinkAttachmentProperty);
            // This is the only set in this class that takes LiveLinkProperties.SystemProperties,
            // added in one call as an array after the attachment properties.
            taskListPropertySet.AddProperties(LiveLinkProperties.SystemProperties.ToArray());
            taskListPropertySet.AddProperty(LiveLinkProperties.ParentFolderNameProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.FolderPathProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.CategoryProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.CategoriesProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.OrderingProperty);
            // ParentIdProperty is added only in this set among those built in this class.
            taskListPropertySet.AddProperty(LiveLinkProperties.ParentIdProperty);
            taskListPropertySet.AddProperty(LiveLinkProperties.AuditTrailProperty);
            return taskListPropertySet;
        }
    }
}
