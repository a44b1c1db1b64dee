/*
 * Reads feature definitions for each locale id (lcid) from a source that subclasses supply, parses
 * each feature's element manifest XML, and keeps the results in per-lcid dictionaries keyed by
 * feature id. ReadFeatures gets raw records from GetFeatures and builds a Feature for each. It
 * sends each manifest root element, by lowercase name, to a ProcessFeature handler. The handlers
 * fill the feature's lists, fields, content types and list templates, the shared site-template
 * association map, or the web template collection, and AddFeature then stores the feature.
 * Lookups, dependency walks and template associations only see what ReadFeatures has stored for
 * the same lcid, so it must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Collection;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.Common.SPS2003Handler
{
	/// <summary>
	/// Subclasses provide the raw feature records and the list template lookup, while this base
	/// class owns parsing, storage and logging.
	/// </summary>
	public abstract class SPSFeatureManager
	{
		/// <summary>
		/// Supplies the TemplateManager used by the field and web template handlers and the
		/// ExecutionReport used by the WriteLogER helpers.
		/// </summary>
		protected SPSContentsManagerBase Manager;

		protected SPSFeatureManager(SPSContentsManagerBase manager)
		{
			Manager = manager;
		}

		/// <summary>
		/// ReadFeatures enumerates the returned list directly, outside its per-feature try block,
		/// so a null result surfaces as an exception from ReadFeatures itself.
		/// </summary>
		protected abstract List<RSFeature> GetFeatures(uint lcid);
		/// <summary>
		/// Called with the manifest's Name and Type; the returned template's ServerTemplate becomes
		/// its key in the feature's list template hash.
		/// </summary>
		protected abstract ListTemplate GetFeatureListTemplate(Guid featId, string listName, int serverTemplate, uint lcid);

		public int GetFeaturesCount(uint lcid)
		{
			// An lcid that has never been read counts as zero features.
			if (!FeatureSet.TryGetValue(lcid, out var vFeatures)) return 0;
			return vFeatures.Count;
		}

		public virtual void ReadFeatures(uint lcid)
		{
			List<RSFeature> vFeaturesList = GetFeatures(lcid);

			foreach (RSFeature f in vFeaturesList)
			{
				try
				{
					// Features with no element definitions are logged and skipped, so they never
					// reach AddFeature and later lookups will not find them.
					if (f.ElementDefinitions == null)
					{
						LogWriteLine( "Did not find the 'ElementManifests' element in feature.xml of feature: {0}", f.Title);
						continue;
					}

					// Enum.Parse throws when Scope is not a FeatureScopeEnum name, and the outer
					// catch then logs and drops the whole feature.
					Feature feat = new Feature(f.FeatureId, f.Title, f.Description, f.IsHidden, (FeatureScopeEnum)Enum.Parse(typeof(FeatureScopeEnum), f.Scope), f.RootDirectory)
					{
						ActivateOnDefault = f.ActivateOnDefault,
						AutoActivateInCentralAdmin = f.AutoActivateInCentralAdmin,
						ReceiverAssembly = f.ReceiverAssembly,
						ReceiverClass = f.ReceiverClass,
						SolutionId = f.SolutionId,
						Version = f.Version,
						Dependencies = f.Dependencies,
					};

					// Each entry is a complete XML document string; malformed XML makes LoadXml
					// throw, which abandons the whole feature through the outer catch.
					foreach (string xml in f.ElementDefinitions)
					{
						XmlDocument xmlDoc = new XmlDocument();
						xmlDoc.LoadXml(xml);

						if (xmlDoc.DocumentElement == null) continue;

						// Lowercasing makes the match case-insensitive, so "ListTemplate" and
						// "listtemplate" both reach the list template handler.
						string elementName = xmlDoc.DocumentElement.Name.ToLower();

						//deteremine element type
						switch (elementName)
						{
							//take listTemplate elements that define new custom list tempaltes these new custom list templates will 
							//be added to the FEATURE_TEMPLATE_LIST 
							//this will correspond to "ServerTemplate" elements in XML, element structure of site templates
							case "listtemplate":
								ProcessFeatureListTemplateElement(feat, xmlDoc.DocumentElement, lcid);
								break;
							case "listinstance":
								ProcessFeatureListInstanceElement(feat, xmlDoc.DocumentElement);
								break;
							case "contenttype":
								ProcessFeatureContentTypeElement(feat, xmlDoc.DocumentElement);
								break;
							case "field":
								ProcessFeatureFieldsElement(feat, xmlDoc.DocumentElement, lcid);
								break;
							case "featuresitetemplateassociation":
								ProcessFeatureSiteTemplateAssociationElement(lcid, feat, xmlDoc.DocumentElement);
								break;
							case "webtemplate":
								ProcessFeatureWebTemplateElement(feat, xmlDoc.DocumentElement, lcid);
								break;
							default:
								LogWriteLine( "Ignoring element of type '{0}' of feature (Id = '{1}', Title = '{2}').", elementName,
									feat.FeatureId, feat.Title);
								break;					
						}

					}

					// The feature is stored only after all its elements are processed; the
					// handlers catch their own exceptions, so one bad element does not drop the
					// feature.
					AddFeature(lcid, feat);
				}
				catch (System.Exception ex)
				{
					LogWriteLine(
						"Failed to process feature (id = '{0}', title = '{1})'", 
							f.FeatureId, f.Title, ex);
				}
			} // foreach
		}

		/// <summary>
		/// Inner collections are emptied but stay registered under the lcid;
		/// FeatureBasedWebTemplates is not touched here.
		/// </summary>
		public void Clear(uint lcid)
		{
			if (FeatureSet.TryGetValue(lcid, out var vFeatures))
			{
				vFeatures.Clear();
			}

			if (_featureSiteTemplateAssociation.TryGetValue(lcid, out var map))
			{
				map.Clear();
			}
		}

		public bool ContainsFeature(uint lcid, Guid featureId)
		{
			return FeatureSet.TryGetValue(lcid, out var vFeatures) && vFeatures.ContainsKey(featureId);
		}

		public Feature GetFeature(uint lcid, Guid featureId)
		{
			if (FeatureSet.TryGetValue(lcid, out var vFeatures) && vFeatures.TryGetValue(featureId, out var feature))
				return feature;

			return null;
		}

		/// <summary>
		/// Adds f first, then recurses only into dependencies not yet collected, so cycles end.
		/// Example: A depends on B and B on A; A is added, B is absent so it is visited and added,
		/// A is present so recursion stops, giving {A, B}.
		/// </summary>
		public void GetFeatureDependenciesDeep(uint lcid, Feature f, ref FeatureCollection allFeatures)
		{
			if (f == null)
				return;

			if (allFeatures == null)
				return;

			if (!allFeatures.Contains(f))
				allFeatures.Add(f);

			foreach (Feature d in GetFeatureDependencies(lcid, f))
			{
				if (!allFeatures.Contains(d))
					GetFeatureDependenciesDeep(lcid, d, ref allFeatures);
			}
		}

		public IList<Guid> GetFeaturesAssociatedToTemplate(uint lcid, string templateName)
		{
			// Returns null when no associations were read for this lcid.
			return _featureSiteTemplateAssociation.TryGetValue(lcid, out var map) ? map.GetValuesCollection(templateName) : null;
		}

		/// <summary>
		/// Dependency ids not loaded for this lcid are skipped, and repeated ids are added once; f
		/// and its Dependencies must be non-null.
		/// </summary>
		public FeatureCollection GetFeatureDependencies(uint lcid, Feature f)
		{
			FeatureCollection collection = new FeatureCollection();

			foreach (Guid id in f.Dependencies)
				if (ContainsFeature(lcid, id))
				{
					var d = GetFeature(lcid, id);
					if (!collection.Contains(d))
						collection.Add(d);
				}


			return collection;
		}


		protected void AddFeature(uint lcid, Feature feature)
		{
			// The first feature stored for an lcid creates its dictionary with room for 300
			// entries.
			if (!FeatureSet.TryGetValue(lcid, out var vFeatures))
			{
				vFeatures = new Dictionary<Guid, Feature>(300);
				FeatureSet.Add(lcid, vFeatures);
			}

			// On a duplicate id the first feature read is kept and the later one is only logged.
			if (vFeatures.TryGetValue(feature.FeatureId, out var existFeature))
			{
				LogWriteLine("Duplicate feature id found for features '{0}' and '{1}'", existFeature.Title, feature.Title);
				return;
			}

			vFeatures.Add(feature.FeatureId, feature);
		}


		/// <summary>
		/// Outer key is the lcid and inner key is the feature id; only AddFeature adds to it.
		/// </summary>
		protected readonly Dictionary<uint, Dictionary<Guid, Feature>> FeatureSet = new Dictionary<uint, Dictionary<Guid, Feature>>(15);

		#region ProcessFeatureElements

		protected virtual void ProcessFeatureWebTemplateElement(Feature feature, XmlNode elementNode, uint lcid)
		{
			LogWriteLine( "Reading ProcessFeatureWebTemplate element of feature (id = '{0}', title = '{1}')",
				feature.FeatureId, feature.Title);

			try
			{
				// Missing BaseTemplateID gives -1 and missing BaseConfigurationID gives 0, so Name
				// "PROJ" with no configuration becomes "PROJ#0", and with configuration 2 becomes
				// "PROJ#2".
				int id = XmlUtils.GetNodeAttrInt(elementNode, "BaseTemplateID", -1);
				string name = SPSUtils.GetNodeAttr(elementNode, "Name", string.Empty);
				int configId = XmlUtils.GetNodeAttrInt(elementNode, "BaseConfigurationID", 0);
				string title = XmlUtils.GetNodeAttrStr(elementNode, "Title");

				SPWebTemplate vWebTemplate = new SPWebTemplate
				{
					WebTemplateFeatureId = feature.FeatureId.ToString(),
					Name = name + "#" + configId,
					Title = title,
					ID = id,
					SetupPath = Path.Combine(feature.RootDirectory, name)
				};

				// The template joins the shared collection before the template manager is given
				// that whole collection plus the new template's name to assign lists and
				// configurations.
				_featureBasedWebTemplates.Add(vWebTemplate);

				Manager.TemplateManager.AssignTemplateListsAndConfigurations(_featureBasedWebTemplates, vWebTemplate.Name, lcid, true);
			}
			catch (System.Exception ex)
			{
				LogWriteLine("Failed to process FeatureWebTemplate element of feature '{0}'.", feature.FeatureId, ex);
			}
		}

		protected virtual void ProcessFeatureSiteTemplateAssociationElement(uint lcid, Feature feature, XmlNode elementNode)
		{
			LogWriteLine("Reading FeatureSiteTemplateAssociation element of feature (id = '{0}', title = '{1}')",
				feature.FeatureId, feature.Title);

			try
			{
				// The Id here names the associated feature, not the feature whose manifest is
				// being read.
				string fid = XmlUtils.GetNodeAttrStr(elementNode, "Id", string.Empty);
				string templateName = SPSUtils.GetNodeAttr(elementNode, "TemplateName", string.Empty);

				// An element missing either attribute is ignored without a log entry; a malformed
				// Id makes the Guid constructor throw, and the catch logs it.
				if (!string.IsNullOrEmpty(fid) && !string.IsNullOrEmpty(templateName))
				{
					Guid guid = new Guid(fid);
					AddSiteTemplateAssociation(lcid, templateName, guid);
				}

			}
			catch (System.Exception ex)
			{
				LogWriteLine(
					"Failed to process FeatureSiteTemplateAssociation element of feature '{0}'.", 
						feature.FeatureId, ex);
			}
		}

		/// <summary>
		/// Per lcid, maps a site template name to the feature ids associated with it; only
		/// FeatureSiteTemplateAssociation elements fill it.
		/// </summary>
		private readonly Dictionary<uint, OneToListMap<string, Guid>> _featureSiteTemplateAssociation = new Dictionary<uint, OneToListMap<string, Guid>>(15);

		private void AddSiteTemplateAssociation(uint lcid, string templateName, Guid fid)
		{
			// The map for an lcid is created on first use with room for 300 entries.
			if (!_featureSiteTemplateAssociation.TryGetValue(lcid, out var map))
			{
				map = new OneToListMap<string, Guid>(300);
				_featureSiteTemplateAssociation[lcid] = map;
			}

			map.AddValue(templateName, fid);
		}

		protected virtual void ProcessFeatureFieldsElement(Feature feature, XmlNode elementNode, uint lcid)
		{
			LogWriteLine( "Reading Fields element of feature (id = '{0}', title = '{1}')",
				feature.FeatureId, feature.Title);

			try
			{
				// The "as" cast yields null for a result that is not a Field, and the method then
				// returns without logging.
				Field field = Manager.TemplateManager.FieldNodeToField(elementNode, lcid, true) as Field;

				if (field == null) return;

				string id = field.GetAttributeValue("id");
				string group = field.GetAttributeValue("group");

				if (string.IsNullOrEmpty(id))
				{
					LogWriteLine("Null fieldId encountered in the Fields element of feature (id = '{0}', title='{1}')",
						feature.FeatureId, feature.Title);
					return;
				}

				// The key joins id and group, so id "{abc}" in group "Base Columns" becomes
				// "{abc}_Base Columns"; the same id in two groups is kept twice, and a repeated
				// key keeps the first field.
				if (!feature.Fields.ContainsKey(id + "_" + group))
					feature.Fields.Add(id + "_" + group, field);
			}
			catch (System.Exception ex)
			{
				LogWriteLine(
					"Failed to process Fields element from element manifest of feature (id = {0}, title = {1}",
						feature.FeatureId, feature.Title, ex);
			}
		}

		protected virtual void ProcessFeatureContentTypeElement(Feature feature, XmlNode elementNode)
		{
			LogWriteLine( "Reading Content Type element of feature (id = {0}, title = {1})",
				feature.FeatureId, feature.Title);

			try
			{
				// The ContentType constructor parses the node; if it throws, the failure is logged
				// and the feature keeps its other content types.
				ContentType contentType = new ContentType(elementNode);
				feature.ContentTypes.Add(contentType);
			}
			catch (System.Exception ex)
			{
				LogWriteLine(
					"Failed to get content types from element manifest of feature (id = {0}, title = {1}",
						feature.FeatureId, feature.Title, ex);
			}
		}

		protected virtual void ProcessFeatureListInstanceElement(Feature feature, XmlNode elementNode)
		{
			LogWriteLine("Reading ListInstance element of feature (id = {0}, title = {1})", feature.FeatureId, feature.Title);

			try
			{
				// Only ListInstance elements carrying a FeatureId are recorded, grouped in
				// FeatureConfigList under that referenced feature's Guid.
				string featId = XmlUtils.GetNodeAttrStr(elementNode, "FeatureId", string.Empty);
				string title = XmlUtils.GetNodeAttrStr(elementNode, "Title", string.Empty);
				string url = XmlUtils.GetNodeAttrStr(elementNode, "Url", string.Empty);
				// TemplateType defaults to an empty string, and int.Parse then throws, so the
				// catch logs it and no list is added.
				string templateType = XmlUtils.GetNodeAttrStr(elementNode, "TemplateType", string.Empty);

				if (!string.IsNullOrEmpty(featId))
				{
					Guid id = new Guid(featId);

					// Both branches build the same SPList; the second also creates the list for a
					// Guid seen for the first time.
					if (feature.FeatureConfigList.TryGetValue(id, out var vlist))
					{
						SPList list = new SPList
						{
							Name = title,
							Url = url,
							ServerTemplate = int.Parse(templateType),
						};
						vlist.Add(list);
					}
					else
					{
						SPList list = new SPList
						{
							Name = title,
							Url = url,
							ServerTemplate = int.Parse(templateType)
						};
						vlist = new List<SPList> { list };
						feature.FeatureConfigList.Add(id, vlist);
					}
				}
			}
			catch (Exception ex)
			{
				LogWriteLine(
					"Failed to get ListInstance from element manifest of feature (id = {0}, title = {1}",
						feature.FeatureId, feature.Title, ex);
			}
		}

		protected virtual void ProcessFeatureListTemplateElement(Feature feature, XmlNode elementNode, uint lcid)
		{
			LogWriteLine("Reading ListTemplate element of feature (id = '{0}', title = '{1}')", 
				feature.FeatureId, feature.Title);

			// Declared outside the try so the failure message can report whatever name and type
			// were read before the exception.
			string name = string.Empty;
			int type = -1;
			try
			{
				name = XmlUtils.GetNodeAttrStr(elementNode, "Name", string.Empty);

				// Names in Constants.ListsWeIgnore are skipped at debug level and never reach
				// GetFeatureListTemplate.
				if (Constants.ListsWeIgnore.Contains(name))
				{
					Log.WriteLine(LogLevel.Debug, "SPS2003Handler", "Ignoring list template '{0}'", name);
					return;
				}

				type = XmlUtils.GetNodeAttrInt(elementNode, "Type", -1);
				// A missing Type reads as -1, so a second template without Type in the same
				// feature is also rejected here.
				if (feature.FeatureListTemplateHash.ContainsKey(type))
				{
                        LogWriteLine(
                            "Ignoring list template element '{0}' of feature '{1}'. " +
                            "This List Template element is of type '{2}' which has already been defined " +
                            " to another list template element within this feature. " +
                            "The List template's 'Type' identifier must be unique within a feature",
                            name, feature.FeatureId, type);
					return;
				}

				ListTemplate template = GetFeatureListTemplate(feature.FeatureId, name, type, lcid);
				// The template inherits the scope of the feature that declares it.
				template.FeatureScope = feature.Scope;
				feature.FeatureListTemplateHash.Add(template.ServerTemplate, template);
			}
			catch (Exception)
			{
				// Failures here go only to the debug log, not to the feature log file.
				Log.WriteLine((object)LogLevel.Debug,
					string.Format("Failed to get ListTemplate (Name = '{0}', Type = '{1}') from element manifest of feature (id = {2}, title = {3}",
					name, type, feature.FeatureId, feature.Title));
			}
		}

		#endregion

		/// <summary>
		/// Accumulates web templates from every feature and every lcid read; Clear does not empty
		/// it.
		/// </summary>
		readonly SPWebTemplateCollection _featureBasedWebTemplates = new SPWebTemplateCollection();

		public SPWebTemplateCollection FeatureBasedWebTemplates
		{
			get { return _featureBasedWebTemplates; }
		}

		protected static internal void LogWriteLine(string messageFormat, params object[] args)
		{
			// Static, so it works without a Manager; all entries go under the "FEATURE" category.
			Log.WriteLineToLogFile("FEATURE", messageFormat, args);
		}

		/// <summary>
		/// Writes to the feature log and also adds an Info entry to the manager's execution report;
		/// the two variants below differ only in severity.
		/// </summary>
		protected internal void WriteLogER(string messageFormat, params object[] args)
		{
			LogWriteLine(messageFormat, args);
			Manager.ExecutionReport.AddEntry(ExecutionReportEntryType.Info, messageFormat, args);
		}
		
		protected internal void WriteLogERWarning(string messageFormat, params object[] args)
		{
			LogWriteLine(messageFormat, args);
			Manager.ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, messageFormat, args);
		}

		protected internal void WriteLogERError(string messageFormat, params object[] args)
		{
			LogWriteLine(messageFormat, args);
			Manager.ExecutionReport.AddEntry(ExecutionReportEntryType.Error, messageFormat, args);
		}
	}
}
