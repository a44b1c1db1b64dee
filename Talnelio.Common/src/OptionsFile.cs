/*
 * Keeps the program's per-user options in one shared ApplicationSettingsBase instance, which
 * writes its user config file after every change. Each typed property passes a computed key to the
 * overridden indexer. The indexer resolves that key to the registered setting name through a map,
 * built once by running every setting getter in a noting mode. On load, settings still at their
 * defaults take values from the previous installed version. Before each save, settings still at
 * their defaults are handed to the provider as their default. One property stores its value
 * encrypted, with a key and vector held in static fields.
 */
namespace Talnelio.Common
{
	using System;
	using System.ComponentModel;
	using System.Configuration;
	using System.Diagnostics;
	using System.Xml.Serialization;
	using System.Windows.Forms;
	using System.Collections.Generic;

	/// <summary>
	/// Generated settings class: each property reads and writes one user-scoped entry through the
	/// base indexer, keyed by the name df.bxy returns for its number. Two properties must never
	/// share a number, or they would overwrite the same stored value.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
	internal sealed class OptionsFile : global::System.Configuration.ApplicationSettingsBase
	{

		/// <summary>
		/// Key and vector shared by every instance, used only by MigrationApi_AzureAccountKey. The
		/// setter passes them by ref, so EncryptString can replace them. The getter decrypts with
		/// whatever the fields hold when it is read.
		/// </summary>
		private static byte[] encryptionKey = new byte[16];
		private static byte[] encryptionVector = new byte[16];
		/// <summary>
		/// Every property set raises PropertyChanged from ApplicationSettingsBase, so this
		/// subscription writes the user config file after each single change.
		/// </summary>
		public OptionsFile()
		{
			// The handler is attached here, before any value is loaded. Because of that, the sets
			// OnSettingsLoaded makes while carrying older values forward are saved as well.
			this.PropertyChanged += new PropertyChangedEventHandler(this.SaveOnPropertyChanged);
		}
		
		/// <summary>
		/// Runs once the stored values are loaded. It fills any setting that is still null or still
		/// the default object from the value stored by the previous application version.
		/// </summary>
		protected override void OnSettingsLoaded(object sender, SettingsLoadedEventArgs e)
		{
			// Properties holds one entry per setting, registered under its property name. The
			// indexer calls below therefore hit PropertyNameOf's fast path and never need the key
			// map. Example: DaysToKeepLogs still reads its default 30 and the previous version
			// stored 45, so the loop sets 45. Had the user stored 10, the 10 would be kept.
			foreach (System.Configuration.SettingsProperty property in this.Properties)
			{
				// Indexer read, which loads the value lazily if needed.
				object settingValue = this[property.Name];
				// A value that is non-null and not taken from the property's default is kept.
				// That user's own choice is never replaced by an older version's value.
				if (settingValue != null && !this.PropertyValues[property.Name].UsingDefaultValue)
				{
					continue;
				}
				// GetPreviousVersion looks for the value in the user config of the previous
				// installed version. It yields null when there is none, for example on a first
				// install.
				// Mono's settings provider has no previous-version lookup; there it counts as none.
				try { settingValue = this.GetPreviousVersion(property.Name); } catch (NotImplementedException) { settingValue = null; }
				// Only NotImplementedException is turned into null above. Any other exception from
				// GetPreviousVersion leaves this method and the load that called it.
				if (settingValue == null)
				{
					// No older value exists, so the current one (possibly the default) stays as it
					// is.
					continue;
				}
				// Setting through the indexer raises PropertyChanged, so each carried-over value
				// is saved at once by SaveOnPropertyChanged.
				this[property.Name] = settingValue;
			}
		}
		/// <summary>
		/// Saves the whole settings file after any change. Save errors, such as a locked or
		/// unwritable config file, are dropped so a property setter never throws. The change then
		/// stays only in memory until a later save succeeds.
		/// </summary>
		private void SaveOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Each Save runs OnSettingsSaving below, which walks every property value. Because a
			// save follows every single set, assigning ten properties in a row performs ten saves.
			try
			{
				this.Save();
			}
			catch
			{
			}
		}
		/// <summary>
		/// Every save writes the whole file, and Mono's provider writes a setting that still stands at
		/// its DefaultSettingValue, or was never read, as an empty value, which then reads back empty.
		/// Such a setting is handed to the save as its default, as .NET's provider does.
		/// </summary>
		protected override void OnSettingsSaving(object sender, CancelEventArgs e)
		{
			// Runs on every Save before the provider writes, so the swap below happens on each
			// save, including those fired from property setters.
			foreach (SettingsPropertyValue value in this.PropertyValues)
			{
				// Read once, so a setting never read is known to stand at its default.
				object current = value.PropertyValue;
				// UsingDefaultValue is true only while a setting has never been assigned. A
				// setting assigned the very text of its default reads false and keeps its own
				// serialized form.
				if (value.UsingDefaultValue)
					value.SerializedValue = value.Property.DefaultValue;
			}
			// The base handler runs last. Any SettingsSaving subscriber therefore sees the
			// substituted values and can still cancel the save through the event args.
			base.OnSettingsSaving(sender, e);
		}
		/// <summary>
		/// Process-wide access point for the single shared settings instance.
		/// </summary>
		public static OptionsFile Instance
		{
			get
			{
				// Returns the same object on every call. It is created at type initialization,
				// after encryptionKey and encryptionVector, because static fields initialize in
				// declaration order.
				return defaultInstance;
			}
		}
		/// <summary>
		/// SettingsBase.Synchronized wraps the instance so indexer access is serialised across
		/// threads. All reads and writes should go through this instance rather than a new
		/// OptionsFile.
		/// </summary>
		private static OptionsFile defaultInstance = (OptionsFile)SettingsBase.Synchronized(new OptionsFile());

		/// <summary>
		/// The properties read and write the base indexer under the key df.bxy gives for their
		/// number, while the settings themselves are registered under the property names. A key
		/// that is no property name is taken to the property that asks for it: on first need, each
		/// setting's getter runs once with the indexer only noting the key it is asked for.
		/// </summary>
		private static Dictionary<string, string> keyToPropertyName;
		/// <summary>
		/// Static slot the indexer fills while noting. PropertyNameOf clears it before each getter
		/// and reads it after, all while holding its lock.
		/// </summary>
		private static string notedKey;
		/// <summary>
		/// Per-instance switch. While true, the indexer getter only records the key it is asked for
		/// and reads no stored value.
		/// </summary>
		private bool notingKeys;

		/// <summary>
		/// Every typed property comes through here with its computed key, and OnSettingsLoaded
		/// comes through with registered names. Both reads and writes end in the base indexer under
		/// the name PropertyNameOf returns.
		/// </summary>
		public override object this[string propertyName]
		{
			get
			{
				// Checked before any name lookup, so noting never loads settings and never
				// recurses into PropertyNameOf while the map is being built.
				if (this.notingKeys)
				{
					notedKey = propertyName;
					// The getter then casts this null. Reference-type properties just return null.
					// Value-type properties such as bool or int throw on the unboxing, which
					// PropertyNameOf swallows after the key is already recorded.
					return null;
				}
				// Example: a getter passes key k. If k is itself a registered name, it is used as
				// is. Otherwise the map turns it into that property's own name, say "LogLevel",
				// and base["LogLevel"] is read.
				return base[this.PropertyNameOf(propertyName)];
			}
			// Setting through base raises PropertyChanged, which the constructor's handler turns
			// into an immediate save. The setter must pass the same key as the getter, since only
			// the keys getters ask for are noted into the map.
			set { base[this.PropertyNameOf(propertyName)] = value; }
		}

		/// <summary>
		/// Fast path: a key that already names a registered setting is returned unchanged, without
		/// taking the lock or touching the map.
		/// </summary>
		private string PropertyNameOf(string key)
		{
			if (this.Properties[key] != null)
				return key;
			// The lock covers the one-time build. Two threads that meet an unknown key together
			// build the map only once, and later callers only find it already set.
			lock (typeof(OptionsFile))
			{
				if (keyToPropertyName == null)
				{
					// Filled in a local and published only when complete, so keyToPropertyName is
					// never seen half filled.
					var map = new Dictionary<string, string>();
					// Turned on for this instance only. The finally below turns it off again even
					// if reflection itself throws.
					this.notingKeys = true;
					try
					{
						// GetProperties also returns Instance and the indexer itself. The
						// attribute test below leaves only the setting properties.
						foreach (System.Reflection.PropertyInfo property in this.GetType().GetProperties())
						{
							// UserScopedSetting derives from SettingAttribute, so every property
							// marked with it is kept for the scan.
							if (!Attribute.IsDefined(property, typeof(SettingAttribute)))
								continue;
							// Cleared first, so a getter that throws before reaching the indexer
							// cannot leave the previous property's key behind.
							notedKey = null;
							// Exceptions are dropped because value-type getters throw when the
							// noted null is cast, and by then the key has already been recorded.
							try { property.GetValue(this, null); } catch { }
							// A getter that never reaches the indexer notes nothing and gets no
							// entry. If two getters note the same key, the one enumerated later
							// overwrites the earlier.
							if (notedKey != null)
								map[notedKey] = property.Name;
						}
					}
					finally
					{
						// Switched back before the map is published, so normal reads resume as
						// soon as the lock is released.
						this.notingKeys = false;
					}
					// Assigned once. Nothing shown resets it, so the scan runs at most once per
					// process.
					keyToPropertyName = map;
				}
			}
			string name;
			// An unmapped key falls through unchanged, so the base indexer then receives a name
			// that has no registered setting.
			return keyToPropertyName.TryGetValue(key, out name) ? name : key;
		}

		/// <summary>
		/// No DefaultSettingValue is given, so a fresh install reads null here until something is
		/// assigned.
		/// </summary>
		[UserScopedSetting]
		[DebuggerNonUserCode]
		public OptionsMessageBoxResults MessageBoxesResults
		{
			get { return (OptionsMessageBoxResults)this[df.bxy(15408)]; }
			set { this[df.bxy(15408)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string OptionFindFindWhat
		{
			// A string setting with an empty DefaultSettingValue reads as the empty string on a
			// fresh install, not as null.
			get { return (string)this[df.bxy(15404)]; }
			set { this[df.bxy(15404)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string OptionFindLookin
		{
			get { return (string)this[df.bxy(13273)]; }
			set { this[df.bxy(13273)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public bool OptionFindoptionsMatchcase
		{
			get { return (bool)this[df.bxy(13256)]; }
			set { this[df.bxy(13256)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public bool OptionFindoptionsMatchwholeword
		{
			get { return (bool)this[df.bxy(13293)]; }
			set { this[df.bxy(13293)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public bool OptionFindoptionsUse
		{
			get { return (bool)this[df.bxy(13197)]; }
			set { this[df.bxy(13197)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string OptionFindoptionsUseValue
		{
			// Stored separately from OptionFindoptionsUse, so assigning both performs two full
			// saves.
			get { return (string)this[df.bxy(13240)]; }
			set { this[df.bxy(13240)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public bool OptionFindfiltersItemstypes
		{
			get { return (bool)this[df.bxy(13138)]; }
			set { this[df.bxy(13138)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string OptionFindfiltersItemstypesValue
		{
			get { return (string)this[df.bxy(13174)]; }
			set { this[df.bxy(13174)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public bool OptionFindfiltersPropertyname
		{
			get { return (bool)this[df.bxy(13073)]; }
			set { this[df.bxy(13073)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string OptionFindfiltersPropertynameValue
		{
			get { return (string)this[df.bxy(13111)]; }
			set { this[df.bxy(13111)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public bool OptionFindfiltersPropertytype
		{
			get { return (bool)this[df.bxy(13008)]; }
			set { this[df.bxy(13008)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string OptionFindfiltersPropertytypeValue
		{
			get { return (string)this[df.bxy(13046)]; }
			set { this[df.bxy(13046)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public bool OptionEvaluationLicenceCheckbox
		{
			get { return (bool)this[df.bxy(12947)]; }
			set { this[df.bxy(12947)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool AnalyzerPluginEnabled
		{
			// Bool defaults are the texts "True" or "False". These are converted to a boxed bool
			// on first read, and the (bool) cast then only unboxes it.
			get { return (bool)this[df.bxy(12979)]; }
			set { this[df.bxy(12979)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string AnalyzerPluginAssemblyPath
		{
			// A separate setting from AnalyzerPluginEnabled. Nothing in this class ties the two
			// together, so the path may be empty while the flag is on.
			get { return (string)this[df.bxy(12969)]; }
			set { this[df.bxy(12969)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string LogFileName
		{
			get { return (string)this[df.bxy(12866)]; }
			set { this[df.bxy(12866)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool LogLevelStackTrace
		{
			get { return (bool)this[df.bxy(12918)]; }
			set { this[df.bxy(12918)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("Debug")]
		public LogLevel LogLevel
		{
			// The default text "Debug" must be text the LogLevel type's converter accepts.
			// Otherwise reading the default fails.
			get { return (LogLevel)this[df.bxy(12899)]; }
			set { this[df.bxy(12899)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("30")]
		public int DaysToKeepLogs
		{
			// The default "30" is parsed into a boxed int on first read. The (int) cast only
			// unboxes, so a stored value of any other numeric type would throw here.
			get { return (int)this[df.bxy(12906)]; }
			set { this[df.bxy(12906)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool TreeMultipleItems
		{
			get { return (bool)this[df.bxy(12827)]; }
			set { this[df.bxy(12827)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool TreeKeywordReuse
		{
			get { return (bool)this[df.bxy(12853)]; }
			set { this[df.bxy(12853)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("1")]
		public int DeployNumVersions
		{
			// Starts at 1. This class puts no range on it, so zero or negative values are stored
			// as given.
			get { return (int)this[df.bxy(12836)]; }
			set { this[df.bxy(12836)] = value; }
		}

		/// <summary>
		/// Holds two counts joined by ";#", one for major and one for minor versions. The default
		/// "-1;#-1" sets both to -1.
		/// </summary>
		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("-1;#-1")]
		public string DeployNumMajorAndMinorVersions
		{
			get { return (string)this[df.bxy(12758)]; }
			set { this[df.bxy(12758)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool DeployUseExistingContainers
		{
			get { return (bool)this[df.bxy(12791)]; }
			set { this[df.bxy(12791)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool ChangeListToSupportVersions
		{
			get { return (bool)this[df.bxy(12779)]; }
			set { this[df.bxy(12779)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool ChangeListToSupportAttachements
		{
			get { return (bool)this[df.bxy(12687)]; }
			set { this[df.bxy(12687)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool ChangeListToRequireContentApproval
		{
			get { return (bool)this[df.bxy(12719)]; }
			set { this[df.bxy(12719)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool ChangeListToAllowMultiResponse
		{
			get { return (bool)this[df.bxy(12616)]; }
			set { this[df.bxy(12616)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("AddExtension")]
		public HandleExistingItem HandleExistingItem
		{
			// The default text "AddExtension" must be accepted by the HandleExistingItem
			// converter. Renaming the matching member would break reading the default.
			get { return (HandleExistingItem)this[df.bxy(12649)]; }
			set { this[df.bxy(12649)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public HandleSecurity HandleSecurity
		{
			get { return (HandleSecurity)this[df.bxy(12570)]; }
			set { this[df.bxy(12570)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool IncrementalSkipNewItems
		{
			get { return (bool)this[df.bxy(12555)]; }
			set { this[df.bxy(12555)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool IncrementalSkipSecurityForExistingItems
		{
			get { return (bool)this[df.bxy(12579)]; }
			set { this[df.bxy(12579)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool DeploySecurity
		{
			get { return (bool)this[df.bxy(12491)]; }
			set { this[df.bxy(12491)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("3")]
		public int NetworkUsage
		{
			// Holds 3 until changed. The setter checks no range, so any int is stored.
			get { return (int)this[df.bxy(12536)]; }
			set { this[df.bxy(12536)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("200000")]
		public int TimeOut
		{
			// Default 200000. Being an int, it cannot hold values above int.MaxValue, and the
			// setter does not reject zero or negatives.
			get { return (int)this[df.bxy(12527)]; }
			set { this[df.bxy(12527)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool ReadTrustedDomainUsers
		{
			get { return (bool)this[df.bxy(12439)]; }
			set { this[df.bxy(12439)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool ReadSubSites
		{
			get { return (bool)this[df.bxy(12428)]; }
			set { this[df.bxy(12428)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool ReadAllVersions
		{
			get { return (bool)this[df.bxy(12467)]; }
			set { this[df.bxy(12467)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("All")]
		public ReadLists ReadLists
		{
			// The default text "All" is converted through the ReadLists type's converter on first
			// read.
			get { return (ReadLists)this[df.bxy(12451)]; }
			set { this[df.bxy(12451)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool ReadHierarchyOnly
		{
			get { return (bool)this[df.bxy(12373)]; }
			set { this[df.bxy(12373)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool ReadAllFolders
		{
			// ReadAllFolders defaults to True, while ReadHierarchyOnly, ReadImmediateChildFolders
			// and ReadNoFolders default to False. Each is its own setting, so nothing here stops
			// several from being True at once.
			get { return (bool)this[df.bxy(12359)]; }
			set { this[df.bxy(12359)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool ReadImmediateChildFolders
		{
			get { return (bool)this[df.bxy(12404)]; }
			set { this[df.bxy(12404)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool ReadNoFolders
		{
			get { return (bool)this[df.bxy(12398)]; }
			set { this[df.bxy(12398)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("120")]
		public int AutoSaveInterval
		{
			// Starts at 120. Like every setting, a change is written to the file at once by
			// SaveOnPropertyChanged.
			get { return (int)this[df.bxy(12316)]; }
			set { this[df.bxy(12316)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("GenerateSuggestions")]
		public RuleEngineInteractionLevel RuleEngineInteractionLevel
		{
			// The default text "GenerateSuggestions" has to be a value the
			// RuleEngineInteractionLevel converter accepts.
			get { return (RuleEngineInteractionLevel)this[df.bxy(12303)]; }
			set { this[df.bxy(12303)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool AutoFixHyperLinkProtocol
		{
			get { return (bool)this[df.bxy(12320)]; }
			set { this[df.bxy(12320)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool HideInternalProperties
		{
			get { return (bool)this[df.bxy(14299)]; }
			set { this[df.bxy(14299)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string PropertiesType
		{
			get { return (string)this[df.bxy(14320)]; }
			set { this[df.bxy(14320)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string DeployVersionModifiedDateTime1
		{
			// Kept as plain text with an empty default. Turning it into a date, and the format
			// used for that, is left to callers.
			get { return (string)this[df.bxy(14305)]; }
			set { this[df.bxy(14305)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string DeployVersionModifiedDateTime2
		{
			// Same form as DeployVersionModifiedDateTime1, stored as a separate setting with its
			// own save.
			get { return (string)this[df.bxy(14214)]; }
			set { this[df.bxy(14214)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string DeployVersionModifiedCondition
		{
			get { return (string)this[df.bxy(14247)]; }
			set { this[df.bxy(14247)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string FSLastRequestedFolder
		{
			// Empty until first set, so the first folder request has no stored starting folder.
			get { return (string)this[df.bxy(14148)]; }
			set { this[df.bxy(14148)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool ShowPropertyMappingReport
		{
			get { return (bool)this[df.bxy(14194)]; }
			set { this[df.bxy(14194)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string WiseUpdateExeLocation
		{
			get { return (string)this[df.bxy(14100)]; }
			set { this[df.bxy(14100)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string WiseUpdateServerUrl
		{
			get { return (string)this[df.bxy(14082)]; }
			set { this[df.bxy(14082)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("-1")]
		public int WiseUpdateAuto
		{
			// Holds -1 until assigned. The int type lets it keep any negative value.
			get { return (int)this[df.bxy(14142)]; }
			set { this[df.bxy(14142)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("09/01/2008 12:00:00")]
		public DateTime WiseUpdateAutoLastCheck
		{
			// The default text is turned into a DateTime by the type's converter on first read.
			// The settings machinery does this with the invariant culture.
			get { return (DateTime)this[df.bxy(14127)]; }
			set { this[df.bxy(14127)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("max")]
		public string LastMainFormBounds
		{
			// Plain text whose default is the literal word "max". Code reading bounds from it must
			// handle that word as well as whatever format it writes back.
			get { return (string)this[df.bxy(14023)]; }
			set { this[df.bxy(14023)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("Replace")]
		public HandleViews HandleViews
		{
			// The default text "Replace" must be accepted by the HandleViews converter when first
			// read.
			get { return (HandleViews)this[df.bxy(14064)]; }
			set { this[df.bxy(14064)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool Analyze
		{
			get { return (bool)this[df.bxy(14052)]; }
			set { this[df.bxy(14052)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("-1")]
		public int DeployVersions
		{
			// Starts at -1, unlike DeployNumVersions, which starts at 1. The two are independent
			// settings.
			get { return (int)this[df.bxy(14060)]; }
			set { this[df.bxy(14060)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("AnyUnmapped")]
		public ShowMappingDialogs DeployShowMappingDialogs
		{
			// Shares its type and its default "AnyUnmapped" with SecurityShowMappingDialogs, but
			// is stored under its own name.
			get { return (ShowMappingDialogs)this[df.bxy(13981)]; }
			set { this[df.bxy(13981)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("AnyUnmapped")]
		public ShowMappingDialogs SecurityShowMappingDialogs
		{
			get { return (ShowMappingDialogs)this[df.bxy(14004)]; }
			set { this[df.bxy(14004)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("ShowAlways")]
		public PropertyMappingDialogs PropertyMappingDialogs
		{
			// The default text "ShowAlways" is converted through the PropertyMappingDialogs type's
			// converter.
			get { return (PropertyMappingDialogs)this[df.bxy(13993)]; }
			set { this[df.bxy(13993)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string RecentFile1
		{
			// One of four independent slots. Moving a file between them takes one set per slot,
			// and each set is a full save.
			get { return (string)this[df.bxy(13894)]; }
			set { this[df.bxy(13894)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string RecentFile2
		{
			// Second of the four recent-file slots, with the same empty default as the others.
			get { return (string)this[df.bxy(13898)]; }
			set { this[df.bxy(13898)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string RecentFile3
		{
			get { return (string)this[df.bxy(13950)]; }
			set { this[df.bxy(13950)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string RecentFile4
		{
			get { return (string)this[df.bxy(13922)]; }
			set { this[df.bxy(13922)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string GetSelectedTargetSharePoint
		{
			get { return (string)this[df.bxy(13846)]; }
			set { this[df.bxy(13846)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string NewProjectSourceStores
		{
			// Source and target store lists are two separate string settings, each empty on a
			// fresh install.
			get { return (string)this[df.bxy(13834)]; }
			set { this[df.bxy(13834)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string NewProjectTargetStores
		{
			get { return (string)this[df.bxy(13859)]; }
			set { this[df.bxy(13859)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string NewProjectFolder
		{
			// Empty by default. A caller that wants a starting folder must allow for "".
			get { return (string)this[df.bxy(13784)]; }
			set { this[df.bxy(13784)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string SPS2001_DefaultWorkSpace
		{
			get { return (string)this[df.bxy(13771)]; }
			set { this[df.bxy(13771)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string SPS2001_RelativePath
		{
			get { return (string)this[df.bxy(13794)]; }
			set { this[df.bxy(13794)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string SPS2001_Destination
		{
			get { return (string)this[df.bxy(13721)]; }
			set { this[df.bxy(13721)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string SPS2001_Username
		{
			get { return (string)this[df.bxy(13749)]; }
			set { this[df.bxy(13749)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string SPS2003_SourceServerAddress
		{
			get { return (string)this[df.bxy(13732)]; }
			set { this[df.bxy(13732)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string SPS2003_TargetServerAddress
		{
			get { return (string)this[df.bxy(13656)]; }
			set { this[df.bxy(13656)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string SPS2003_SourceUsername
		{
			get { return (string)this[df.bxy(13692)]; }
			set { this[df.bxy(13692)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string SPS2003_TargetUsername
		{
			get { return (string)this[df.bxy(13589)]; }
			set { this[df.bxy(13589)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string MigrationApi_AzureAccountName
		{
			get { return (string)this[df.bxy(13570)]; }
			set { this[df.bxy(13570)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool MigrationApi_RememberAzureAccountKey
		{
			// Stored separately from MigrationApi_AzureAccountKey. That property's setter stores
			// whatever it is given, whatever this flag holds.
			get { return (bool)this[df.bxy(13600)]; }
			set { this[df.bxy(13600)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string MigrationApi_AzureAccountKey
		{
			// While PropertyNameOf is noting keys, the indexer returns null and records the key
			// before DecryptString runs. Whatever DecryptString does with null therefore cannot
			// keep this property out of the map.
			get
			{
				// Stored form is the encrypted string. A value written while the key fields held
				// other bytes will not decrypt correctly here.
				return Utils.DecryptString((string)this[df.bxy(13519)], encryptionKey, encryptionVector);
			}
			set
			{
				// Encrypts before storing, so only ciphertext reaches the user config file.
				// Because the key and vector are passed by ref, they may change on every set.
				string encrypted = Utils.EncryptString(value, ref encryptionKey, ref encryptionVector);
				// Writing through the indexer saves at once. The stored ciphertext thus matches
				// the key and vector as they stand right after EncryptString.
				this[df.bxy(13519)] = encrypted;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("Private")]
		public string OptionMigrationApi_AzureStorageType
		{
			// Free text with default "Private". No type check limits which words can be stored.
			get { return (string)this[df.bxy(13538)]; }
			set { this[df.bxy(13538)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool OptionMigrationApi_PackageEncryption
		{
			get { return (bool)this[df.bxy(13454)]; }
			set { this[df.bxy(13454)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string Exporter_ServerAddress
		{
			get { return (string)this[df.bxy(13397)]; }
			set { this[df.bxy(13397)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool AutoSave
		{
			// Defaults to True. Being a bool setting, it converts from the text "True" on first
			// read.
			get { return (bool)this[df.bxy(13378)]; }
			set { this[df.bxy(13378)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool PropertyMapping_Overwrite
		{
			get { return (bool)this[df.bxy(13429)]; }
			set { this[df.bxy(13429)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool AutoFixDateTimeValues
		{
			get { return (bool)this[df.bxy(13423)]; }
			set { this[df.bxy(13423)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool AutoFixIntegerValues
		{
			get { return (bool)this[df.bxy(13317)]; }
			set { this[df.bxy(13317)] = value; }
		}

		/// <summary>
		/// No default is given, so this is null until the form's location is first saved. Callers
		/// must allow for null.
		/// </summary>
		[UserScopedSetting]
		[DebuggerNonUserCode]
		public WindowLocation FindItemFormLocation
		{
			get { return (WindowLocation)this[df.bxy(13360)]; }
			set { this[df.bxy(13360)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		public WindowLocation OptionsFormLocation
		{
			// Like FindItemFormLocation, it has no default, so it reads null until a location is
			// first stored.
			get { return (WindowLocation)this[df.bxy(13359)]; }
			set { this[df.bxy(13359)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		public WindowLocation InfoItemsNavigationFormLocation
		{
			// No default either, so callers must handle null before the form's first save.
			get { return (WindowLocation)this[df.bxy(19419)]; }
			set { this[df.bxy(19419)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		public WindowLocation RuleSetEditorFormLocation
		{
			// Also null until first assigned, since no DefaultSettingValue is given.
			get { return (WindowLocation)this[df.bxy(19451)]; }
			set { this[df.bxy(19451)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		public WindowLocation SendProjectLogsFormLocation
		{
			// Same null-until-stored behavior as the other form locations.
			get { return (WindowLocation)this[df.bxy(19357)]; }
			set { this[df.bxy(19357)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool HideEmptyProperties
		{
			get { return (bool)this[df.bxy(19377)]; }
			set { this[df.bxy(19377)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("Modify")]
		public LookupToChoice OptionAutoFixLookup
		{
			// The default text "Modify" must be accepted by the LookupToChoice converter.
			get { return (LookupToChoice)this[df.bxy(19373)]; }
			set { this[df.bxy(19373)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("200")]
		public int SourceXmlSplitterPosition
		{
			// This and the five splitter settings after it all default to 200, but each is its own
			// setting with its own save.
			get { return (int)this[df.bxy(19289)]; }
			set { this[df.bxy(19289)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("200")]
		public int TargetXmlSplitterPosition
		{
			get { return (int)this[df.bxy(19315)]; }
			// Independent of SourceXmlSplitterPosition, although both start at 200.
			set { this[df.bxy(19315)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("200")]
		public int SourceFsSplitterPosition
		{
			get { return (int)this[df.bxy(19221)]; }
			set { this[df.bxy(19221)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("200")]
		public int SourceSpsSplitterPosition
		{
			get { return (int)this[df.bxy(19212)]; }
			set { this[df.bxy(19212)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("200")]
		public int TargetFsSplitterPosition
		{
			get { return (int)this[df.bxy(19238)]; }
			set { this[df.bxy(19238)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("200")]
		public int TargetSpsSplitterPosition
		{
			get { return (int)this[df.bxy(19161)]; }
			set { this[df.bxy(19161)] = value; }
		}

		/// <summary>
		/// No default is given, so this reads null until first assigned.
		/// </summary>
		[UserScopedSetting]
		[DebuggerNonUserCode]
		public LastFileLocations LastFileLocations
		{
			get { return (LastFileLocations)this[df.bxy(19187)]; }
			set { this[df.bxy(19187)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool PropertyMapping_AddMissing
		{
			get { return (bool)this[df.bxy(19181)]; }
			set { this[df.bxy(19181)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool ShowGettingStartedWizard
		{
			get { return (bool)this[df.bxy(19078)]; }
			set { this[df.bxy(19078)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool DeployShowBoolMappingDialog
		{
			get { return (bool)this[df.bxy(19129)]; }
			set { this[df.bxy(19129)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string IllegalToLegalChars
		{
			// Empty by default, so no replacements apply until something is stored.
			get { return (string)this[df.bxy(19037)]; }
			set { this[df.bxy(19037)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool AddSiteNameToGroups
		{
			get { return (bool)this[df.bxy(19017)]; }
			set { this[df.bxy(19017)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string FolderHierarchyPropertyName
		{
			get { return (string)this[df.bxy(19045)]; }
			set { this[df.bxy(19045)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool DeployShowApprovalStatusMappingDialog
		{
			get { return (bool)this[df.bxy(18969)]; }
			set { this[df.bxy(18969)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool AutoMapUnmappedGroups
		{
			get { return (bool)this[df.bxy(18983)]; }
			set { this[df.bxy(18983)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool ShowWarningUnmappedRoles
		{
			get { return (bool)this[df.bxy(18909)]; }
			set { this[df.bxy(18909)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool AutoFixHyperLinkURLs
		{
			get { return (bool)this[df.bxy(18932)]; }
			set { this[df.bxy(18932)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool AutoFixOccurences
		{
			get { return (bool)this[df.bxy(18915)]; }
			set { this[df.bxy(18915)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool ShowOnlyRelevantValues
		{
			get { return (bool)this[df.bxy(18845)]; }
			set { this[df.bxy(18845)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("1")]
		public int ADCacheExpiryTime
		{
			// Starts at 1. As an int it takes whole numbers only.
			get { return (int)this[df.bxy(18826)]; }
			set { this[df.bxy(18826)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool ReadWebParts
		{
			get { return (bool)this[df.bxy(18852)]; }
			set { this[df.bxy(18852)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool ReadNavigation
		{
			get { return (bool)this[df.bxy(18859)]; }
			set { this[df.bxy(18859)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool DoNotReadDisabledUsers
		{
			get { return (bool)this[df.bxy(18776)]; }
			set { this[df.bxy(18776)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string UsersAndGroupsXMLFileLocation
		{
			// Empty until set. Callers must handle "" before treating it as a path.
			get { return (string)this[df.bxy(18801)]; }
			set { this[df.bxy(18801)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool DoNotReadUsersAndGroups
		{
			get { return (bool)this[df.bxy(18711)]; }
			set { this[df.bxy(18711)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool ImportADUsersAndGroups
		{
			get { return (bool)this[df.bxy(18703)]; }
			set { this[df.bxy(18703)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool AbortCommitWhenErrorOccurs
		{
			get { return (bool)this[df.bxy(18724)]; }
			set { this[df.bxy(18724)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool EnableMetaDataWarning
		{
			get { return (bool)this[df.bxy(18649)]; }
			set { this[df.bxy(18649)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool ChangeListToSupportMinorVersions
		{
			get { return (bool)this[df.bxy(18679)]; }
			set { this[df.bxy(18679)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool ReadADUsersAndGroups
		{
			get { return (bool)this[df.bxy(18582)]; }
			set { this[df.bxy(18582)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool DoNotDeployBlockedExtension
		{
			get { return (bool)this[df.bxy(18573)]; }
			set { this[df.bxy(18573)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool AutoTruncateLongFiles
		{
			get { return (bool)this[df.bxy(18593)]; }
			set { this[df.bxy(18593)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool AutoTruncateLongFolders
		{
			get { return (bool)this[df.bxy(18527)]; }
			set { this[df.bxy(18527)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool OptionDeployWebParts
		{
			get { return (bool)this[df.bxy(18551)]; }
			set { this[df.bxy(18551)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string PreviouslyReadDomainInfo
		{
			// Plain text, empty on a fresh install.
			get { return (string)this[df.bxy(18530)]; }
			set { this[df.bxy(18530)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string LastSelectedRule
		{
			get { return (string)this[df.bxy(18437)]; }
			set { this[df.bxy(18437)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool NoDatabaseUpdate
		{
			get { return (bool)this[df.bxy(18484)]; }
			set { this[df.bxy(18484)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("5")]
		public decimal MaxWCFLogSize
		{
			// The default "5" becomes a boxed decimal. The cast must stay (decimal), since
			// unboxing it as int or double throws.
			get { return (decimal)this[df.bxy(18471)]; }
			set { this[df.bxy(18471)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("Silent")]
		public string FileSizeNotificationMode
		{
			// Held as free text rather than a typed value, so any string, including a misspelled
			// one, is stored without complaint.
			get { return (string)this[df.bxy(20437)]; }
			set { this[df.bxy(20437)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("[Default]")]
		public string SourcePropertiesInCommitReport
		{
			// The default is the literal text "[Default]", brackets included. Code comparing
			// against it must use exactly that text.
			get { return (string)this[df.bxy(20428)]; }
			set { this[df.bxy(20428)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("[Default]")]
		public string TargetPropertyInCommitReport
		{
			// Same literal default "[Default]" as SourcePropertiesInCommitReport, kept under a
			// separate name.
			get { return (string)this[df.bxy(20461)]; }
			set { this[df.bxy(20461)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string SourceFieldToCheckForDuplicates
		{
			// Empty by default, meaning no source field is named until one is stored.
			get { return (string)this[df.bxy(20352)]; }
			set { this[df.bxy(20352)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string TargetFieldToCheckForDuplicates
		{
			get { return (string)this[df.bxy(20384)]; }
			set { this[df.bxy(20384)] = value; }
		}

		/// <summary>
		/// Comma-separated list of suggestor names, tried in the listed order.
		/// </summary>
		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("ByEmail,ById,ByName,ByRegex,ByProvider,ByDisplayName,ByLoginToDisplay,ByUserName")]
		public string EntityMappingSuggestors
		{
			get { return (string)this[df.bxy(20288)]; }
			set { this[df.bxy(20288)] = value; }
		}

		/// <summary>
		/// Comma-separated list, in the same form as EntityMappingSuggestors.
		/// </summary>
		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("ById,ByName,ByDisplayName,ByeRoomName")]
		public string GroupMappingSuggestors
		{
			// The default lists four names, in the same comma-separated order-sensitive form.
			get { return (string)this[df.bxy(20344)]; }
			set { this[df.bxy(20344)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool RetrieveExistingListOnCreate
		{
			// Bool setting defaulting to False, converted from that text on first read.
			get { return (bool)this[df.bxy(20241)]; }
			set { this[df.bxy(20241)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string CustomXmlTemplate
		{
			// Empty by default, so no custom template text is present on a fresh install.
			get { return (string)this[df.bxy(20276)]; }
			set { this[df.bxy(20276)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool IgnoreLargeDataItemsAttachments
		{
			get { return (bool)this[df.bxy(20262)]; }
			set { this[df.bxy(20262)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool DoNotUploadFilesWithoutCheckIn
		{
			get { return (bool)this[df.bxy(20166)]; }
			set { this[df.bxy(20166)] = value; }
		}

		/// <summary>
		/// Locale id and name joined by ';', for example "1033;English".
		/// </summary>
		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("1033;English")]
		public string LanguageFilter
		{
			get { return (string)this[df.bxy(20199)]; }
			set { this[df.bxy(20199)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool UpdateSiteQuickLaunch
		{
			get { return (bool)this[df.bxy(20116)]; }
			set { this[df.bxy(20116)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool UpdateSiteTopNavigation
		{
			get { return (bool)this[df.bxy(20098)]; }
			set { this[df.bxy(20098)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool DeleteAutoCreatedProperties
		{
			get { return (bool)this[df.bxy(20154)]; }
			set { this[df.bxy(20154)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool LoadFolderMetaData
		{
			get { return (bool)this[df.bxy(20062)]; }
			set { this[df.bxy(20062)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool ReadSecurity
		{
			get { return (bool)this[df.bxy(20043)]; }
			set { this[df.bxy(20043)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool PreserveApprovalStatus
		{
			get { return (bool)this[df.bxy(20094)]; }
			set { this[df.bxy(20094)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool OverrideReadSPSRestrictions
		{
			get { return (bool)this[df.bxy(19991)]; }
			set { this[df.bxy(19991)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool ReadSPS2003PortalAreasAsWSS
		{
			get { return (bool)this[df.bxy(19979)]; }
			set { this[df.bxy(19979)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string MaxItemCountInLists
		{
			// Numeric in nature but kept as text with an empty default. Parsing it must handle "",
			// unlike NumberOfListItemsToRead, whose default is "5000".
			get { return (string)this[df.bxy(20015)]; }
			set { this[df.bxy(20015)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string ListItemCollectionPositionNext
		{
			// Empty on a fresh install. Whatever text is assigned is stored as is.
			get { return (string)this[df.bxy(19931)]; }
			set { this[df.bxy(19931)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("ID")]
		public string ListItemsOrderByFieldName
		{
			// Default is the text "ID". It is plain text, so any field name can be stored.
			get { return (string)this[df.bxy(19960)]; }
			set { this[df.bxy(19960)] = value; }
		}

		/// <summary>
		/// Kept as a string, so callers must parse it. The default parses to 5000.
		/// </summary>
		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("5000")]
		public string NumberOfListItemsToRead
		{
			get { return (string)this[df.bxy(19858)]; }
			set { this[df.bxy(19858)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("1433")]
		public string SqlServerPort
		{
			// Port number stored as a string. The default is "1433".
			get { return (string)this[df.bxy(19850)]; }
			set { this[df.bxy(19850)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool ForceUsingRemoteService
		{
			// Bool setting defaulting to False.
			get { return (bool)this[df.bxy(19896)]; }
			set { this[df.bxy(19896)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool UseSpnEndpointIdentity
		{
			get { return (bool)this[df.bxy(19792)]; }
			set { this[df.bxy(19792)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool UseRemoteDeployerProxyCache
		{
			get { return (bool)this[df.bxy(19785)]; }
			set { this[df.bxy(19785)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool UseIECookieBasedAuthentication
		{
			get { return (bool)this[df.bxy(19821)]; }
			set { this[df.bxy(19821)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("Empty ACL for broken inheritance")]
		public string SecurityDeploymentLogic
		{
			// The default is a whole phrase. Code matching it must compare the full text exactly,
			// spaces included.
			get { return (string)this[df.bxy(19714)]; }
			set { this[df.bxy(19714)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool PrioritizeGroups
		{
			get { return (bool)this[df.bxy(19770)]; }
			set { this[df.bxy(19770)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool FixInvalidACLEntries
		{
			get { return (bool)this[df.bxy(19669)]; }
			set { this[df.bxy(19669)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool BreakSecurityInheritanceForEmptyACLS
		{
			get { return (bool)this[df.bxy(19648)]; }
			set { this[df.bxy(19648)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool IgnoreInvalidUserTypeValues
		{
			get { return (bool)this[df.bxy(19695)]; }
			set { this[df.bxy(19695)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("10000")]
		public decimal XmlHttpTimeouts_ResolveTimeout
		{
			// Four decimal settings follow: 10000 here and 60000 for connect, send and receive.
			// Where an int is needed, each must be converted, e.g. (int)60000m gives 60000.
			get { return (decimal)this[df.bxy(19587)]; }
			set { this[df.bxy(19587)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("60000")]
		public decimal XmlHttpTimeouts_ConnectTimeout
		{
			// Default 60000, held as a decimal like its three siblings.
			get { return (decimal)this[df.bxy(19616)]; }
			set { this[df.bxy(19616)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("60000")]
		public decimal XmlHttpTimeouts_SendTimeout
		{
			get { return (decimal)this[df.bxy(19521)]; }
			set { this[df.bxy(19521)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("60000")]
		public decimal XmlHttpTimeouts_ReceiveTimeout
		{
			get { return (decimal)this[df.bxy(19557)]; }
			set { this[df.bxy(19557)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("180000")]
		public decimal CreateRootSiteTimeout
		{
			// Default 180000, stored as a decimal, so conversion to an int is left to callers.
			get { return (decimal)this[df.bxy(19482)]; }
			set { this[df.bxy(19482)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool UseLinkResolverService
		{
			get { return (bool)this[df.bxy(19504)]; }
			set { this[df.bxy(19504)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("10000")]
		public decimal URLRegistrationTimeOut
		{
			// Default 10000, decimal like the other timeout settings in this class.
			get { return (decimal)this[df.bxy(19497)]; }
			set { this[df.bxy(19497)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("60")]
		public decimal ReadingADBaseTimeOutInSeconds
		{
			// Default 60. As a decimal it can also hold fractional values.
			get { return (decimal)this[df.bxy(17350)]; }
			set { this[df.bxy(17350)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool DisregardDisabledUsers
		{
			get { return (bool)this[df.bxy(17380)]; }
			set { this[df.bxy(17380)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("5000")]
		public decimal ADEntitiesChunkSize
		{
			// Default 5000, held as a decimal, so callers needing a count must convert it.
			get { return (decimal)this[df.bxy(17309)]; }
			set { this[df.bxy(17309)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("2")]
		public decimal MaximumADReadingThreads
		{
			// Default 2. Being a decimal, nothing here keeps it a whole number.
			get { return (decimal)this[df.bxy(17289)]; }
			set { this[df.bxy(17289)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("1000")]
		public decimal ADQueryPageSize
		{
			// Default 1000, decimal like ADEntitiesChunkSize.
			get { return (decimal)this[df.bxy(17313)]; }
			set { this[df.bxy(17313)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("10")]
		public decimal CacheCompletionWaitTime
		{
			// Default 10, decimal like the other numeric settings in this group.
			get { return (decimal)this[df.bxy(17233)]; }
			set { this[df.bxy(17233)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("en:")]
		public string RemovePropertiesPrefix
		{
			// Default is the three-character text "en:", colon included.
			get { return (string)this[df.bxy(17225)]; }
			set { this[df.bxy(17225)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool OptimizeSecurity
		{
			get { return (bool)this[df.bxy(17254)]; }
			set { this[df.bxy(17254)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool DeployApprovedVersionsOnly
		{
			get { return (bool)this[df.bxy(17169)]; }
			set { this[df.bxy(17169)] = value; }
		}

		/// <summary>
		/// An empty default gives an empty or null list depending on how the serializer reads "".
		/// Callers should check for null before use.
		/// </summary>
		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public List<string> GetSelectedListItemsNameAndId
		{
			get { return (List<string>)this[df.bxy(17162)]; }
			set { this[df.bxy(17162)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public List<string> GetSource
		{
			// Like GetSelectedListItemsNameAndId, the empty default may come back as null, so
			// callers check before use.
			get { return (List<string>)this[df.bxy(17192)]; }
			set { this[df.bxy(17192)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public List<string> GetTarget
		{
			// Same List<string> form and empty default as GetSource.
			get { return (List<string>)this[df.bxy(17106)]; }
			set { this[df.bxy(17106)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool DeployMinorAsMajorVersions
		{
			get { return (bool)this[df.bxy(17092)]; }
			set { this[df.bxy(17092)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool OptionDeployLastMinorAsMajorVersions
		{
			get { return (bool)this[df.bxy(17145)]; }
			set { this[df.bxy(17145)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("http://")]
		public string AutoFixHyperLinkDefaultProtocol
		{
			get { return (string)this[df.bxy(17028)]; }
			set { this[df.bxy(17028)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("Site")]
		public string InfoPathTemplateDeployLevel
		{
			// Free text with default "Site". Any other text is stored without a check.
			get { return (string)this[df.bxy(17060)]; }
			set { this[df.bxy(17060)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool FlatGroupMembers
		{
			get { return (bool)this[df.bxy(16984)]; }
			set { this[df.bxy(16984)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool DeployCorruptFileVersions
		{
			get { return (bool)this[df.bxy(16971)]; }
			set { this[df.bxy(16971)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string DNSToNetBiosMapping
		{
			get { return (string)this[df.bxy(17005)]; }
			set { this[df.bxy(17005)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("60000")]
		public decimal O365HttpTimeouts_RequestTimeout
		{
			// Default 60000, held as a decimal.
			get { return (decimal)this[df.bxy(16921)]; }
			set { this[df.bxy(16921)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string FbaUserName
		{
			get { return (string)this[df.bxy(16953)]; }
			set { this[df.bxy(16953)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string FbaPassword
		{
			get { return (string)this[df.bxy(16941)]; }
			set { this[df.bxy(16941)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool UseUniquePermissionForRootItem
		{
			get { return (bool)this[df.bxy(16849)]; }
			set { this[df.bxy(16849)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("Service")]
		public ReadADSecurityEnum OptionUseServiceToGetUserandGroup
		{
			// The default text "Service" must be accepted by the ReadADSecurityEnum converter.
			get { return (ReadADSecurityEnum)this[df.bxy(16886)]; }
			set { this[df.bxy(16886)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("300")]
		public int MaximumUploadTime
		{
			// Default 300, int setting with no range check.
			get { return (int)this[df.bxy(16784)]; }
			set { this[df.bxy(16784)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-8\" ?> \r\n<RuleEngine>\r\n<SelectedRulesSets>\r\n  <SelectedRulesSet type=\"SPS2007\" path=\"@DEPLOYER@\\Rules\\MOSSRuleSet.xml\" /> \r\n  <SelectedRulesSet type=\"Confluence\" path=\"@DEPLOYER@\\Rules\\ConfluenceRuleSet.xml\" /> \r\n  <SelectedRulesSet type=\"AquaLogic\" path=\"@DEPLOYER@\\Rules\\ALRuleSet.xml\" /> \r\n  <SelectedRulesSet type=\"Exchange\" path=\"@DEPLOYER@\\Rules\\ExRuleSet.xml\" /> \r\n  <SelectedRulesSet type=\"O365\" path=\"@DEPLOYER@\\Rules\\O365RuleSet.xml\" /> \r\n  <SelectedRulesSet type=\"Documentum\" path=\"@DEPLOYER@\\Rules\\DocumentumRuleSet.xml\" /> \r\n  <SelectedRulesSet type=\"DocumentumCloud\" path=\"@DEPLOYER@\\Rules\\DocumentumCloudRuleSet.xml\" /> \r\n  <SelectedRulesSet type=\"DocuShare\" path=\"@DEPLOYER@\\Rules\\DocuShareRuleSet.xml\" /> \r\n  <SelectedRulesSet type=\"eRoom\" path=\"@DEPLOYER@\\Rules\\eRRuleSet.xml\" />\r\n  <SelectedRulesSet type=\"Google\" path=\"@DEPLOYER@\\Rules\\GoogleRuleSet.xml\" /> \r\n  <SelectedRulesSet type=\"FileSystem\" path=\"@DEPLOYER@\\Rules\\FSRuleSet.xml\" /> \r\n  <SelectedRulesSet type=\"HyperWave\" path=\"@DEPLOYER@\\Rules\\FSRuleSet.xml\" /> \r\n  <SelectedRulesSet type=\"HummingbirdDM\" path=\"@DEPLOYER@\\Rules\\HummingbirdDMRuleSet.xml\" /> \r\n <SelectedRulesSet type=\"HCP\" path=\"@DEPLOYER@\\Rules\\HCPRuleSet.xml\" /> \r\n  <SelectedRulesSet type=\"HPEContent\" path=\"@DEPLOYER@\\Rules\\HPEContentRuleSet.xml\" />\r\n  <SelectedRulesSet type=\"ContentServer\" path=\"@DEPLOYER@\\Rules\\ContentServerRuleSet.xml\" />\r\n  <SelectedRulesSet type=\"LiveLink\" path=\"@DEPLOYER@\\Rules\\LLRuleSet.xml\" /> \r\n  <SelectedRulesSet type=\"LotusNotes\" path=\"@DEPLOYER@\\Rules\\LNRuleSet.xml\" /> \r\n  <SelectedRulesSet type=\"OracleWCI\" path=\"@DEPLOYER@\\Rules\\OracleWCIRuleSet.xml\" /> \r\n  <SelectedRulesSet type=\"SPS2003\" path=\"@DEPLOYER@\\Rules\\SPS2003RuleSet.xml\" /> \r\n <SelectedRulesSet type=\"SPS2010\" path=\"@DEPLOYER@\\Rules\\SPS2010RuleSet.xml\" />\r\n <SelectedRulesSet type=\"SPS2013\" path=\"@DEPLOYER@\\Rules\\SPS2013RuleSet.xml\" />\r\n <SelectedRulesSet type=\"SPS2016\" path=\"@DEPLOYER@\\Rules\\SPS2016RuleSet.xml\" />\r\n <SelectedRulesSet type=\"SPS2013Online\" path=\"@DEPLOYER@\\Rules\\SPOnlineRuleSet.xml\" />\r\n <SelectedRulesSet type=\"SPS2019\" path=\"@DEPLOYER@\\Rules\\SPS2019RuleSet.xml\" /></SelectedRulesSets>\r\n</RuleEngine>\r\n")]
		public string SelectedRuleSets
		{
			// The default is a full XML document with one SelectedRulesSet element per type, each
			// carrying a type and a path under Rules. Two types point at the same file. The
			// @DEPLOYER@ token stays literal here, so any expansion happens in code that reads
			// this value.
			get { return (string)this[df.bxy(16770)]; }
			set { this[df.bxy(16770)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public string DeployBlockedExtensionWithDifferentExtension
		{
			get { return (string)this[df.bxy(16829)]; }
			set { this[df.bxy(16829)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string BlockedExtensionAlternativeExtension
		{
			// Empty by default. Whatever text is stored is returned unchanged.
			get { return (string)this[df.bxy(16704)]; }
			set { this[df.bxy(16704)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool ReadImmediateSubsite
		{
			// ReadImmediateSubsite starts True and ReadAllSubSite starts False. Both are separate
			// settings.
			get { return (bool)this[df.bxy(16751)]; }
			set { this[df.bxy(16751)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool ReadAllSubSite
		{
			get { return (bool)this[df.bxy(16666)]; }
			set { this[df.bxy(16666)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string OptionsListFilterText
		{
			get { return (string)this[df.bxy(16651)]; }
			set { this[df.bxy(16651)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("0")]
		public int PropertiesCreatedCount
		{
			// Stored as a setting, so `PropertiesCreatedCount++` is a get followed by a set, and
			// that set writes the whole file.
			get { return (int)this[df.bxy(16673)]; }
			set { this[df.bxy(16673)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("0")]
		public int PropertiesUpdatedCount
		{
			// Same counting pattern as PropertiesCreatedCount, starting at 0.
			get { return (int)this[df.bxy(16606)]; }
			set { this[df.bxy(16606)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool OptionAbortProblematicItemsAttachments
		{
			get { return (bool)this[df.bxy(16631)]; }
			// Bool setting defaulting to True.
			set { this[df.bxy(16631)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool DeployFlatStructureExceptFirstLevelCompoundDocuments
		{
			get { return (bool)this[df.bxy(16540)]; }
			set { this[df.bxy(16540)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string DeployFlatFilterSourceProperty
		{
			get { return (string)this[df.bxy(16555)]; }
			// Empty by default, together with DeployFlatFilterSourcePropertyValue below.
			set { this[df.bxy(16555)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string DeployFlatFilterSourcePropertyValue
		{
			get { return (string)this[df.bxy(16456)]; }
			set { this[df.bxy(16456)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("128")]
		public int MaxFileOrFolderNameLength
		{
			// Default 128. It is an int setting with no range check here.
			get { return (int)this[df.bxy(16404)]; }
			set { this[df.bxy(16404)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("255")]
		public int OptionsMaxCustomListItemLength
		{
			// Default 255, independent of MaxFileOrFolderNameLength.
			get { return (int)this[df.bxy(16398)]; }
			set { this[df.bxy(16398)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool DeployBlockedExtensionWithAlternativeExtension
		{
			get { return (bool)this[df.bxy(16431)]; }
			set { this[df.bxy(16431)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool IsTargetOnPremiseAsOnline
		{
			// Bool setting defaulting to False, stored independently of IsSourceOnPremiseAsOnline.
			get { return (bool)this[df.bxy(18428)]; }
			set { this[df.bxy(18428)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool IsSourceOnPremiseAsOnline
		{
			get { return (bool)this[df.bxy(18326)]; }
			set { this[df.bxy(18326)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool DeploySourceMMField
		{
			get { return (bool)this[df.bxy(18312)]; }
			set { this[df.bxy(18312)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string FindAndReplaceFilePath
		{
			// Empty by default, so callers must handle "" before using it as a path.
			get { return (string)this[df.bxy(18340)]; }
			set { this[df.bxy(18340)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool SendScheduleCommitAddedEmailNotification
		{
			// This and the next two notification flags all start False, and each saves on its own.
			get { return (bool)this[df.bxy(18269)]; }
			set { this[df.bxy(18269)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool SendScheduleCommitStartedEmailNotification
		{
			get { return (bool)this[df.bxy(18276)]; }
			set { this[df.bxy(18276)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool SendScheduleCommitFinishedEmailNotification
		{
			get { return (bool)this[df.bxy(18185)]; }
			set { this[df.bxy(18185)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool MailServerAuthentication
		{
			get { return (bool)this[df.bxy(18141)]; }
			set { this[df.bxy(18141)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool SendCommitReportEmailNotification
		{
			get { return (bool)this[df.bxy(18164)]; }
			set { this[df.bxy(18164)] = value; }
		}

		/// <summary>
		/// Stored as a string, so the default is the text "False" rather than an address.
		/// </summary>
		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public string NotificationEmailId
		{
			get { return (string)this[df.bxy(18070)]; }
			set { this[df.bxy(18070)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool UseSSL
		{
			// Bool setting defaulting to False.
			get { return (bool)this[df.bxy(18050)]; }
			set { this[df.bxy(18050)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string MailAuthUsername
		{
			// Empty until assigned.
			get { return (string)this[df.bxy(18059)]; }
			set { this[df.bxy(18059)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string MailAuthPassword
		{
			get { return (string)this[df.bxy(18106)]; }
			set { this[df.bxy(18106)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("0")]
		public int OptionDeployVersionsDelta
		{
			// Starts at 0, unlike DeployVersions, which starts at -1.
			get { return (int)this[df.bxy(18005)]; }
			set { this[df.bxy(18005)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool OptionDeployApprovedVersionsOnlyDelta
		{
			get { return (bool)this[df.bxy(17999)]; }
			set { this[df.bxy(17999)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool OptionDeployMinorAsMajorVersionsDelta
		{
			get { return (bool)this[df.bxy(17941)]; }
			set { this[df.bxy(17941)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string OptionDeployVersionModifiedDateTime1Delta
		{
			get { return (string)this[df.bxy(17971)]; }
			set { this[df.bxy(17971)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string OptionDeployVersionModifiedDateTime2Delta
		{
			get { return (string)this[df.bxy(17861)]; }
			set { this[df.bxy(17861)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string OptionDeployNumMajorAndMinorVersionsDelta
		{
			// Its default is empty, not "-1;#-1" like DeployNumMajorAndMinorVersions. Code
			// expecting two parts around ";#" must allow for the empty case.
			get { return (string)this[df.bxy(17903)]; }
			set { this[df.bxy(17903)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("0")]
		public int OptionDeployNumVersionsDelta
		{
			// Starts at 0, while DeployNumVersions starts at 1.
			get { return (int)this[df.bxy(17841)]; }
			set { this[df.bxy(17841)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string OptionDeployVersionModifiedConditionDelta
		{
			get { return (string)this[df.bxy(17748)]; }
			set { this[df.bxy(17748)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool OptionDeploySecurityDelta
		{
			get { return (bool)this[df.bxy(17790)]; }
			set { this[df.bxy(17790)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public HandleExistingItem OptionHandleExistingItemDelta
		{
			get { return (HandleExistingItem)this[df.bxy(17680)]; }
			set { this[df.bxy(17680)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("OverwriteAll")]
		public HandleSecurity HandleSecurityDelta
		{
			// Unlike HandleSecurity, whose default text is empty, this setting starts as
			// "OverwriteAll".
			get { return (HandleSecurity)this[df.bxy(17718)]; }
			set { this[df.bxy(17718)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool IncrementalSkipNewItemsDelta
		{
			get { return (bool)this[df.bxy(17698)]; }
			set { this[df.bxy(17698)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool IncrementalSkipSecurityForExistingItemsDelta
		{
			get { return (bool)this[df.bxy(17601)]; }
			set { this[df.bxy(17601)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string GlobalMappingPath
		{
			// Empty until a mapping path is stored.
			get { return (string)this[df.bxy(17556)]; }
			set { this[df.bxy(17556)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool UseNormalGlobalMappingDeploy
		{
			get { return (bool)this[df.bxy(17542)]; }
			set { this[df.bxy(17542)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool UseGlobalMappingDelta
		{
			// Bool setting defaulting to False, separate from UseNormalGlobalMappingDeploy.
			get { return (bool)this[df.bxy(17573)]; }
			set { this[df.bxy(17573)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool IsProblematicOnly
		{
			get { return (bool)this[df.bxy(17491)]; }
			set { this[df.bxy(17491)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool SecurityAutoMapping
		{
			get { return (bool)this[df.bxy(17485)]; }
			set { this[df.bxy(17485)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool AzureAuthentication
		{
			get { return (bool)this[df.bxy(17529)]; }
			set { this[df.bxy(17529)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool IgnoreMigrationDBDuringDeployment
		{
			get { return (bool)this[df.bxy(17429)]; }
			set { this[df.bxy(17429)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool ReadHiddenList
		{
			get { return (bool)this[df.bxy(17463)]; }
			set { this[df.bxy(17463)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool AutoSplitList
		{
			// Defaults to False, so AutoSplitListValue has no effect until this is set.
			get { return (bool)this[df.bxy(17444)]; }
			set { this[df.bxy(17444)] = value; }
		}

		/// <summary>
		/// Used only when AutoSplitList is on. The default is 4500.
		/// </summary>
		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("4500")]
		public int AutoSplitListValue
		{
			get { return (int)this[df.bxy(17450)]; }
			set { this[df.bxy(17450)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("1")]
		public int OptionRetrySecond
		{
			// Starts at 1. The int type allows zero or negatives, which the setter does not
			// reject.
			get { return (int)this[df.bxy(23495)]; }
			set { this[df.bxy(23495)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("1")]
		public int OptionRetryTimes
		{
			// Default 1, stored independently of OptionRetrySecond.
			get { return (int)this[df.bxy(23537)]; }
			set { this[df.bxy(23537)] = value; }
		}

		/// <summary>
		/// Time-of-day kept as text in a culture-dependent format such as "12:00:00 PM". It must be
		/// parsed with a matching culture.
		/// </summary>
		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("12:00:00 PM")]
		public string OptionPauseTime
		{
			get { return (string)this[df.bxy(23520)]; }
			set { this[df.bxy(23520)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("12:00:00 PM")]
		public string OptionResumeTime
		{
			// Same default text as OptionPauseTime, so pause and resume start at the same time of
			// day until one is changed.
			get { return (string)this[df.bxy(23440)]; }
			set { this[df.bxy(23440)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool OptionUseAutoPause
		{
			// Bool setting defaulting to False.
			get { return (bool)this[df.bxy(23427)]; }
			set { this[df.bxy(23427)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool OptionUseAutoRetry
		{
			// Separate from OptionUseAutoPause. Each flag is saved on its own set.
			get { return (bool)this[df.bxy(23484)]; }
			set { this[df.bxy(23484)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string ReplaceReserveName
		{
			// Empty by default. Any replacement text is stored as given.
			get { return (string)this[df.bxy(23465)]; }
			set { this[df.bxy(23465)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("12:00:00 PM")]
		public string ExporterOptionPause
		{
			// Same culture-dependent time text as OptionPauseTime, stored under its own name.
			get { return (string)this[df.bxy(23386)]; }
			set { this[df.bxy(23386)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("12:00:00 PM")]
		public string ExporterOptionResume
		{
			// Shares the default "12:00:00 PM" with ExporterOptionPause.
			get { return (string)this[df.bxy(23414)]; }
			set { this[df.bxy(23414)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool ExportOptionUseAutoPauseAndResume
		{
			// Bool setting defaulting to False.
			get { return (bool)this[df.bxy(23405)]; }
			set { this[df.bxy(23405)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool HyperLinkToNoteType
		{
			get { return (bool)this[df.bxy(23311)]; }
			set { this[df.bxy(23311)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool IsReExport
		{
			// Bool setting defaulting to False.
			get { return (bool)this[df.bxy(23355)]; }
			set { this[df.bxy(23355)] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("False")]
		public bool OptionAlwaysAddUnmappedValuesAsLegalValues
		{
			get { return (bool)this[df.bxy(23340)]; }
			// Last setting in the class. Like the others, it must keep a number no other property
			// uses.
			set { this[df.bxy(23340)] = value; }
		}
	}
}
