/*
 * Exports a user's Google contacts through the People API as DataItem records.
 * GetPeopleServiceSession builds one PeopleService per user name and keeps it in the default
 * MemoryCache with a ten-minute sliding expiration. Both Connect and GetGoogleItems go through
 * that method. GetGoogleItems pages through the user's connections and folds entries that share a
 * name source id into a single Person, merging their emails and phone numbers. CreateItem turns
 * each resulting Person into one DataItem. It flattens multi-valued fields into text, or into one
 * property per type label, as CustomOptions selects; the pair helpers and GetUniqueKey build those
 * labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Runtime.Caching;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Http;
using Google.Apis.Services;
using Google.Apis.Calendar.v3.Data;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmGoogleExporter.CustomOptions;
using Talnelio.Common.ExecutionReport;
using Google.Apis.People.v1;
using Google.Apis.People.v1.Data;
using Google.Apis.Requests;

namespace Talnelio.Common.EcmGoogleExporter.Handlers
{
    class ContactsHandler : ItemHandlerBase<IDirectResponseSchema>
    {
        /// <summary>
        /// Chooses, per field group (phones, emails, IMs, postal addresses), how CreateItem lays
        /// out multi-valued contact data.
        /// </summary>
        private readonly CustomOptions.CustomOptions _customOptions;
        /// <summary>
        /// Used as is when its UserId matches the requested user name; any other user gets an
        /// impersonated credential instead.
        /// </summary>
        private readonly UserCredential _credential;

        public ContactsHandler(UserCredential credential, CustomOptions.CustomOptions customOptions, IExecutionReport executionReport)
            : base(executionReport)
        {
            _customOptions = customOptions;
            _credential = credential;
            // Registers the contact property set so that items created by this handler can carry
            // the contact properties set in CreateItem.
            AllPropertySets.Add(GooglePropertySets.ContactPropertySet);
        }

        /// <summary>
        /// Returns a People API client for the given user, reusing a cached one when present. The
        /// cache key is the user name plus a fixed suffix, so each user gets their own client and
        /// the key does not clash with other handlers' keys.
        /// </summary>
        private PeopleService GetPeopleServiceSession(string userName)
        {
            PeopleService service = null;
            MemoryCache cache = MemoryCache.Default;
            var key = string.Format("{0}-{1}", userName, "Google Contacts");
            CacheItem cacheItem = cache.GetCacheItem(key);
            if (cacheItem != null)
            {
                // If the cached value is not a PeopleService, the cast yields null and no new
                // client is built on this call.
                service = cacheItem.Value as PeopleService;

                // Extend chache entry life
                if (service != null)
                {
                    // Re-setting the entry restarts its ten-minute sliding window, so a client
                    // stays alive while exports for that user keep using it.
                    cache.Set(cacheItem, new CacheItemPolicy { SlidingExpiration = TimeSpan.FromMinutes(10) });
                }
            }
            else
            {
                IConfigurableHttpClientInitializer googleCredentioal = null;
                // For any other user, the client is built from Utils.ImpersonateUser with only the
                // read-only contacts scope requested.
                if (_credential.UserId.Equals(userName))
                    googleCredentioal = _credential;
                else googleCredentioal = Utils.ImpersonateUser(userName, new[] { PeopleService.Scope.ContactsReadonly });

                service = new PeopleService(new Google.Apis.Services.BaseClientService.Initializer() { 
                        HttpClientInitializer = googleCredentioal, 
                        ApplicationName = "TalnelioExporter" 
                    });

                // Add leaves an existing entry in place if another caller has stored the same key
                // since the lookup above; this call still returns its own new instance.
                cache.Add(key, service, new CacheItemPolicy { SlidingExpiration = TimeSpan.FromMinutes(10) });
            }

            return service;
        }

        /// <summary>
        /// Collects every connection of the user named by the parent folder's user-context property
        /// and removes duplicates before returning them. The dictionary key is the source id taken
        /// from the metadata of the first name, or the resource name when there are no names.
        /// </summary>
        protected override IEnumerable<IDirectResponseSchema> GetGoogleItems(Folder parent)
        {
            //  Key is the user's contactId
            IDictionary<string, Person> contactsDic = new Dictionary<string, Person>();
            PeopleResource.ConnectionsResource.ListRequest listRequest = GetPeopleServiceSession(parent.GetPropertyValue(GoogleProperties.UserContextProperty).ToString()).People.Connections.List("people/me");
            // The field mask limits each returned person to the fields CreateItem reads; any field
            // left out here stays null and is skipped there.
            listRequest.RequestMaskIncludeField = "person.urls,person.names,person.email_addresses,person.nicknames,person.im_clients,person.organizations,person.phone_numbers,person.relations,person.birthdays,person.biographies,person.addresses";
            listRequest.PageSize = 100;
            // With newest-first ordering, the entry kept for a duplicate key is the most recently
            // modified one, and older duplicates only add their emails and phone numbers to it.
            listRequest.SortOrder = PeopleResource.ConnectionsResource.ListRequest.SortOrderEnum.LASTMODIFIEDDESCENDING;
            var response = listRequest.Execute();
            // A page with no connections ends the loop, as does a page without a next-page token;
            // an empty first response yields an empty list.
            while (response.Connections != null)
            {
                foreach (var person in response.Connections)
                {
                    Person ExistedPerson;
                    Name firstNameEntry = person.Names == null ? null : person.Names.FirstOrDefault();
                    string firstname = firstNameEntry != null ? GetIDFromName(firstNameEntry) : person.ResourceName;
                    if (!contactsDic.TryGetValue(firstname, out ExistedPerson))
                    {
                        contactsDic[firstname] = person;
                    }
                    else
                    {
                        // Only emails and phone numbers are merged. Every other field of a later
                        // duplicate is dropped, and the kept Person's lists are changed in place.
                        ExistedPerson.EmailAddresses = MergeDublicateContactEmails(ExistedPerson.EmailAddresses, person.EmailAddresses);
                        ExistedPerson.PhoneNumbers = MergeDublicateContactPhoneNumbers(ExistedPerson.PhoneNumbers, person.PhoneNumbers);
                    }
                }
                if (response.NextPageToken == null)
                {
                    break;
                }
                listRequest.PageToken = response.NextPageToken;
                response = listRequest.Execute();
            }
            return new List<Person>(contactsDic.Values);
        }

        /// <summary>
        /// Only checks that a People client can be built or found for the user; the password is not
        /// used. Any exception is turned into a false return with the error text stored.
        /// </summary>
        public override bool Connect(string username, string password)
        {
            try
            {
                GetPeopleServiceSession(username);
                return true;
            }
            catch (Exception ex)
            {
                IsConnected = false;
                LastConnectionError = "Failed connecting to Google Contact service: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Contacts are exported flat, so this handler returns null here.
        /// </summary>
        public override IEnumerable<Folder> GetFolders(Folder parent)
        {
            return null;
        }

        public override Folder CreateFolder(Folder parent, IDirectResponseSchema item)
        {
            return null;
        }

        /// <summary>
        /// Builds exactly one DataItem from a Person and yields it. Fields are handled in a fixed
        /// order, and the null checks skip any group the API did not return.
        /// </summary>
        public override IEnumerable<Item> CreateItem(Folder parent, IDirectResponseSchema entry)
        {
            var contact = entry as Person;
            if (contact == null)
            {
                throw new ArgumentException("Entry is not of type Contact", "entry");
            }

            string Name = string.Empty;
            if (contact.Names != null)
            {
                // Called with a null item, so this only returns the DisplayName of the first
                // non-null name; the name parts are set further down, once the item exists.
                Name = GetContactNameProperties(null, contact.Names);

            }

            // Makes the display name unique within the parent; the result also becomes the item's
            // id property.
            string uniqueName = Utils.GetUniqueName(parent, Name, false);
            // Despite the variable name, this takes the FamilyName of the first Names entry and
            // stores it as the title.
            string firstName = contact.Names == null ? null : contact.Names.Select(x => x.FamilyName).FirstOrDefault();
            var contactItem = new DataItem(parent, uniqueName, Name, GooglePropertySets.ContactPropertySet, string.Empty, string.Empty);

            SetItemPropertyValue(contactItem, GoogleProperties.UserContextProperty, parent.GetPropertyValue(GoogleProperties.UserContextProperty));
            SetItemPropertyValue(contactItem, GoogleProperties.TitleProperty, firstName);
            SetItemPropertyValue(contactItem, GoogleProperties.IdProperty, uniqueName);
            SetItemPropertyValue(contactItem, GoogleProperties.ItemTypeProperty, ItemType.Contact);
            SetItemPropertyValue(contactItem, GoogleProperties.ItemTypeIdProperty, (int)ItemType.Contact);

            if (contact.Names != null)
            {
                GetContactNameProperties(contactItem, contact.Names);
            }
            if (contact.Nicknames != null)
            {
                SetItemPropertyValue(contactItem, GoogleProperties.NickNameProperty, contact.Nicknames[0].Value);
            }
            if (contact.Birthdays != null)
            {
                // Every birthday writes to the same property, so the last one in the list wins. A
                // structured date is written day/month/year, for example 5/3/1990; without a date,
                // the free-text form is used.
                foreach (Birthday Birthday in contact.Birthdays)
                {
                    SetItemPropertyValue(contactItem, GoogleProperties.BirthDayProperty, Birthday.Date == null ? Birthday.Text :
                        string.Format("{0}/{1}/{2}", Birthday.Date.Day, Birthday.Date.Month, Birthday.Date.Year));
                }
            }
            if (contact.PhoneNumbers != null)
            {
                // SeparatePrimaryOnly puts the first phone number in its own property as "type :
                // value" (the type falls back to "Phone"). It then removes that entry from the
                // Person's list, so the combined property holds only the rest. The removal changes
                // the Person object itself.
                if (_customOptions.ContactsPhoneNumbers == PhoneNumbers.SeparatePrimaryOnly)
                {
                    SetItemPropertyValue(contactItem, GoogleProperties.PrimaryPhoneNumberProperty, string.Format("{0} : {1}", contact.PhoneNumbers[0].Type ?? "Phone", contact.PhoneNumbers[0].Value));
                    contact.PhoneNumbers.RemoveAt(0);
                    SetItemPropertyValue(contactItem, GoogleProperties.PhoneNumbersProperty, GetValues(GetPhoneNumberPairs(contact.PhoneNumbers)));
                }
                else if (_customOptions.ContactsPhoneNumbers == PhoneNumbers.NoSeparation)
                {
                    SetItemPropertyValue(contactItem, GoogleProperties.PhoneNumbersProperty, GetValues(GetPhoneNumberPairs(contact.PhoneNumbers)));
                }
                else
                {
                    // Any other option value gives one property per type label, for example
                    // "mobilePhoneNumber".
                    CreateSeperatePropertyForEachEntry(contactItem, GetPhoneNumberPairs(contact.PhoneNumbers), "PhoneNumber");
                }
            }
            if (contact.EmailAddresses != null)
            {
                // Follows the same three layouts as the phone numbers, with "Email" as the
                // fallback type.
                if (_customOptions.ContactsEmails == EmailAddresses.SeparatePrimaryOnly)
                {
                    SetItemPropertyValue(contactItem, GoogleProperties.PrimaryEmailProperty, string.Format("{0} : {1}", contact.EmailAddresses[0].Type ?? "Email", contact.EmailAddresses[0].Value));
                    contact.EmailAddresses.RemoveAt(0);
                    SetItemPropertyValue(contactItem, GoogleProperties.EmailsProperty, GetValues(GetEmailsPairs(contact.EmailAddresses)));
                }
                else if (_customOptions.ContactsEmails == EmailAddresses.NoSeparation)
                {
                    SetItemPropertyValue(contactItem, GoogleProperties.EmailsProperty, GetValues(GetEmailsPairs(contact.EmailAddresses)));
                }
                else
                {
                    CreateSeperatePropertyForEachEntry(contactItem, GetEmailsPairs(contact.EmailAddresses), "Email");
                }
            }
            if (contact.ImClients != null)
            {

                // IM entries use the formatted protocol as their label and the username as their
                // value.
                if (_customOptions.ContactsIMs == IMAddresses.SeparatePrimaryOnly)
                {
                    SetItemPropertyValue(contactItem, GoogleProperties.PrimaryIMAddressProperty, string.Format("{0} : {1}", contact.ImClients[0].FormattedProtocol ?? "IM", contact.ImClients[0].Username));
                    contact.ImClients.RemoveAt(0);
                    SetItemPropertyValue(contactItem, GoogleProperties.IMAddressesProperty, GetValues(GetIMPairs(contact.ImClients)));
                }
                else if (_customOptions.ContactsIMs == IMAddresses.NoSeparation)
                {
                    SetItemPropertyValue(contactItem, GoogleProperties.IMAddressesProperty, GetValues(GetIMPairs(contact.ImClients)));

                }
                else
                {
                    CreateSeperatePropertyForEachEntry(contactItem, GetIMPairs(contact.ImClients), "IM");
                }
            }
            if (contact.Addresses != null)
            {
                // Addresses use the API's formatted value, so individual address parts are not
                // exported.
                if (_customOptions.ContactsPostalAddresses == PostalAddresses.SeparatePrimaryOnly)
                {
                    SetItemPropertyValue(contactItem, GoogleProperties.PrimaryPostalAddressProperty, string.Format("{0} : {1}", contact.Addresses[0].Type ?? "Address", contact.Addresses[0].FormattedValue));
                    contact.Addresses.RemoveAt(0);
                    SetItemPropertyValue(contactItem, GoogleProperties.PostalAddressesProperty, GetValues(GetPostalAddressParis(contact.Addresses)));
                }
                else if (_customOptions.ContactsPostalAddresses == PostalAddresses.NoSeparation)
                {
                    SetItemPropertyValue(contactItem, GoogleProperties.PostalAddressesProperty, GetValues(GetPostalAddressParis(contact.Addresses)));
                }

                else
                {
                    CreateSeperatePropertyForEachEntry(contactItem, GetPostalAddressParis(contact.Addresses), "Address");
                }
            }
            if (contact.Urls != null)
            {
                // The suffix is empty, so each URL's property id is just its unique type label,
                // for example "work" or "Unknown".
                CreateSeperatePropertyForEachEntry(contactItem, GetWebSiteUrls(contact.Urls), string.Empty);
            }
            if (contact.Relations != null)
            {
                SetItemPropertyValue(contactItem, GoogleProperties.RelationsProperty, GetValues(GetRelationsPairs(contact.Relations)));
            }
            if (contact.Organizations != null)
            {
                // Only the first organization is exported, split into organization name and job
                // title.
                Organization contactOrganization = contact.Organizations[0];
                SetItemPropertyValue(contactItem, GoogleProperties.OrganizationsProperty, contactOrganization.Name);
                SetItemPropertyValue(contactItem, GoogleProperties.JobTitleProperty, contactOrganization.Title);
            }
            if (contact.Biographies != null)
            {
                SetItemPropertyValue(contactItem, GoogleProperties.NotesProperty, contact.Biographies[0].Value);
            }
            yield return contactItem;

        }

        /// <summary>
        /// Has two modes. With a null item, it returns the DisplayName of the first non-null name.
        /// With an item, it writes that name's given, family, middle and phonetic parts to the item
        /// and returns an empty string. Null entries in the list are skipped; an all-null list
        /// returns an empty string.
        /// </summary>
        private string GetContactNameProperties(DataItem contactItem,IList<Name> names)
        {
            foreach (var name in names)
            {
                if (name != null)
                {
                    if (contactItem == null)
                    {
                        return name.DisplayName;
                    }
                    SetItemPropertyValue(contactItem, GoogleProperties.FirstNameProperty, name.GivenName);
                    SetItemPropertyValue(contactItem, GoogleProperties.LastNameProperty, name.FamilyName);
                    SetItemPropertyValue(contactItem, GoogleProperties.MiddleNameProperty, name.MiddleName);
                    SetItemPropertyValue(contactItem, GoogleProperties.PhoneticFirstNameProperty, name.PhoneticGivenName);
                    SetItemPropertyValue(contactItem, GoogleProperties.PhoneticLastNameProperty, name.PhoneticFamilyName);
                    break;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Creates a LongText property on the item's property set for each label that has none yet.
        /// The id is label plus suffix and the display name is label, space, suffix: key "home"
        /// with "Email" gives id "homeEmail", shown as "home Email".
        /// </summary>
        private void CreateSeperatePropertyForEachEntry(DataItem contactItem, IDictionary<string, string> collection, string contactInfo)
        {
            foreach (KeyValuePair<string, string> pair in collection)
            {
                var AddressProperty = contactItem.PropertySet.GetPropertyById(pair.Key + contactInfo);
                if (AddressProperty == null)
                {
                    AddressProperty = new Property(pair.Key + contactInfo, pair.Key + " " + contactInfo, PropertyType.LongText);
                    contactItem.PropertySet.AddProperty(AddressProperty);
                }
                SetItemPropertyValue(contactItem, AddressProperty, pair.Value);
            }
        }

        /// <summary>
        /// Each of the pair builders maps entries to unique labels in list order. The labels come
        /// from GetUniqueKey, so Dictionary.Add cannot hit a duplicate key.
        /// </summary>
        private IDictionary<string, string> GetPostalAddressParis(IList<Address> addressess)
        {
            IDictionary<string, string> pairs = new Dictionary<string, string>();
            foreach (var address in addressess)
            {
                pairs.Add(GetUniqueKey(address.Type, pairs), address.FormattedValue);
            }
            return pairs;
        }

        private IDictionary<string, string> GetEmailsPairs(IList<EmailAddress> emailAddressess)
        {
            IDictionary<string, string> pairs = new Dictionary<string, string>();
            foreach (var email in emailAddressess)
            {
                pairs.Add(GetUniqueKey(email.Type, pairs), email.Value);
            }
            return pairs;
        }
        /// <summary>
        /// A null or empty base becomes "Unknown"; repeats get a counter. Trace for three "home"
        /// entries: the first gets "home"; the second finds "home" taken and gets "home 1"; the
        /// third finds "home" and "home 1" taken and gets "home 2".
        /// </summary>
        private string GetUniqueKey(string keyBase, IDictionary<string, string> collection)
        {
            int i = 1;
            keyBase = string.IsNullOrEmpty(keyBase) ? "Unknown" : keyBase;
            var uniqueName = keyBase;
            while (collection.ContainsKey(uniqueName))
            {
                uniqueName = string.Format("{0} {1}", keyBase, i++);
            }
            return uniqueName;
        }

        private IDictionary<string, string> GetIMPairs(IList<ImClient> imClients)
        {
            IDictionary<string, string> pairs = new Dictionary<string, string>();
            foreach (var imAddress in imClients)
            {
                // For IM clients the label comes from FormattedProtocol rather than a type field.
                pairs.Add(GetUniqueKey(imAddress.FormattedProtocol, pairs), imAddress.Username);
            }
            return pairs;
        }

        private IDictionary<string, string> GetPhoneNumberPairs(IList<PhoneNumber> phoneNumbers)
        {
            IDictionary<string, string> pairs = new Dictionary<string, string>();
            foreach (var number in phoneNumbers)
            {
                pairs.Add(GetUniqueKey(number.Type, pairs), number.Value);
            }
            return pairs;
        }

        private IDictionary<string, string> GetWebSiteUrls(IList<Url> Urls)
        {
            IDictionary<string, string> pairs = new Dictionary<string, string>();
            foreach (var url in Urls)
            {
                pairs.Add(GetUniqueKey(url.Type, pairs), url.Value);
            }
            return pairs;
        }

        private IDictionary<string, string> GetRelationsPairs(IList<Relation> relations)
        {

            IDictionary<string, string> pairs = new Dictionary<string, string>();
            foreach (var relation in relations)
            {
                // For relations, the value is the related person's name text from the Relation
                // entry.
                pairs.Add(GetUniqueKey(relation.Type, pairs), relation.Person);
            }
            return pairs;
        }

        /// <summary>
        /// Joins the pairs into one text value. Each pair is written as "key: value", a newline and
        /// "; ". Trim then removes only whitespace, so {mobile: 123, work: 456} gives "mobile:
        /// 123\n; work: 456\n;". The key is placed in the format string itself, while the value is
        /// passed as the format argument.
        /// </summary>
        private string GetValues(IDictionary<string, string> KeyValuePair)
        {
            var StringBulder = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in KeyValuePair)
            {
                StringBulder.AppendFormat(pair.Key + ": {0}\n", pair.Value);
                StringBulder.Append("; ");
            }
            return StringBulder.ToString().Trim();
        }

        /// <summary>
        /// If the main list is null, the secondary list itself is taken over. If both exist,
        /// secondary entries the email comparer does not match are appended to the main list in
        /// place. If the secondary list is null, the main list is returned unchanged.
        /// </summary>
        private IList<EmailAddress> MergeDublicateContactEmails(IList<EmailAddress> mainemails, IList<EmailAddress> secondaryemails)
        {
            if (mainemails == null && secondaryemails != null)
            {
                mainemails = secondaryemails;
            }
            else if (mainemails != null && secondaryemails != null)
            {
                foreach (var nextAddress in secondaryemails)
                {
                    if (!mainemails.Contains(nextAddress, new GoogleEmailComparer()))
                    {
                        mainemails.Add(nextAddress);
                    }
                }
            }
            return mainemails;
        }

        /// <summary>
        /// Works the same way as the email merge, using the phone-number comparer to decide which
        /// entries already exist.
        /// </summary>
        private IList<PhoneNumber> MergeDublicateContactPhoneNumbers(IList<PhoneNumber> mainNumbers, IList<PhoneNumber> secondaryNumbers)
        {
            if (mainNumbers == null && secondaryNumbers != null)
            {
                mainNumbers = secondaryNumbers;
            }
            else if (mainNumbers != null && secondaryNumbers != null)
            {
                foreach (var nextNumber in secondaryNumbers)
                {
                    if (!mainNumbers.Contains(nextNumber, new GooglePhoneNumberComparer()))
                    {
                        mainNumbers.Add(nextNumber);
                    }
                }
            }
            return mainNumbers;
        }

        /// <summary>
        /// Contacts have no calendar ACLs; callers must not ask this handler for them.
        /// </summary>
        public override IList<Google.Apis.Calendar.v3.Data.AclRule> GetCalendarAcl(Item item)
        {
            throw new NotSupportedException();
        }

        public override IList<Google.Apis.Drive.v2.Data.Permission> GetDocumentAcl(Item item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The dedup key in GetGoogleItems: names whose metadata carry the same source id are
        /// treated as one contact.
        /// </summary>
        private string GetIDFromName(Name name)
        {
            return name.Metadata.Source.Id;
        }

    }
}
