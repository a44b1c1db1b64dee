/*
 * Chooses a site template for an SPS2003 site being deployed and records it, together with that
 * template's language, in the site's deployment options. ConcreteExecute collects the target
 * store's templates. When the target is below the virtual-server level, it also adds the enclosing
 * root site's custom templates. It keeps the visible templates whose name starts with the source's
 * template name, then ranks them by how many of their auto-created lists share a title with the
 * source site's lists. When the name filter leaves nothing, GetBestMatch chooses by language, the
 * STS#1 name, the source template id and the count of auto-created lists.
 */
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Actions
{
	[RuleEditor("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.SetBestWorkspaceTemplateEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null", "")]
	[System.Runtime.Serialization.DataContract(Name = "SetBestWorkspaceTemplate", Namespace = "DRE")]
	[RulePartUsage(MaxInstances = 1)]
	public class SetBestWorkspaceTemplate : DeploymentAction
	{
		protected override void ConcreteExecute(DeployItemsOptions options, InfoItem item)
		{
			// Options are looked up and, if absent, created and registered before the site check,
			// so even a non-site item leaves with an options entry.
			var itemOpts = options[item as CompositeInfoItem];
			if (itemOpts == null)
			{
				itemOpts = new CompositeDeploymentOptions(options, item as CompositeInfoItem);
				options[item as CompositeInfoItem] = itemOpts;
			}

			var site = item as SPS2003Site;
			if (site == null)
				return;

			var infoStore = ((SPS2003InfoStore)options.Target.InfoStore);
			var allTemplates = new List<SPS2003SiteTemplate>(infoStore.SiteTemplates);

			//If we are deploying a subsite / list, we need to try and compute the targetted template using also the root site templates;			
			if (!(options.Target is SPS2003VirtualServer))
			{
				// Walks up from the target to its nearest enclosing SPS2003Site, so that site's
				// root can add its custom templates to the candidates.
				CompositeInfoItem currentLevel = options.Target;
				while (!(currentLevel is SPS2003Site))
				{
					currentLevel = currentLevel.Parent;
				}

				var site2 = currentLevel as SPS2003Site;
				var rootWss = site2.GetRootSite() as SPS2003RootWss;
				if (rootWss != null)
				{
					allTemplates.AddRange(rootWss.CustomSiteTemplates);
				}
			}

			string templateName = (string)site.Properties[SPS2003InfoStore.SiteTemplateNameProperty.Name];
			if(string.IsNullOrEmpty(templateName)) // Without a template name string the default template is used
			{
				templateName = "MPS";
			}

			// The prefix test is case-sensitive, so a source name of STS matches both STS#0 and
			// STS#1, while hidden templates are dropped.
			var templates = allTemplates.FindAll(delegate (SPS2003SiteTemplate template) { return template.Name.StartsWith(templateName) && !template.IsHidden; });
			var originalSiteSubsites = new HashSet<string>();
			// Holds the titles of the source site's lists, which are compared below against each
			// template's auto-created list titles; duplicate titles collapse into one entry.
			foreach (SPS2003BaseList list in site.Children.OfType<SPS2003BaseList>())
			{
				originalSiteSubsites.Add(list.Title);
			}

			int matchedCount = 0;
            int templateListsCount = 0;
            SPS2003SiteTemplate bestSiteTemplate = null;

            //Let's see if we have any templates to choose from...
            if (templates.Count > 0)
                bestSiteTemplate = templates[0];

            foreach (var template in templates)
            {
                int currentMatchCount = 0;
                int currentTemplateListsCount = 0;
                foreach (var list in template.GetAutocreatedLists((options.Target is SPS2003VirtualServer)))
                {
                    currentTemplateListsCount++;
                    if (originalSiteSubsites.Contains(list.Title))
                    {
                        currentMatchCount++;
                    }
                }

                // A template wins with more title matches, or with equal matches and fewer
                // auto-created lists than the current best. Because both counters start at 0, a
                // zero-match template never replaces templates[0]. For example, A (2 matches, 5
                // lists) followed by B (2 matches, 3 lists) sets A first, then B wins the tie
                // because 5 > 3.
                if (matchedCount < currentMatchCount || (matchedCount == currentMatchCount && templateListsCount > currentTemplateListsCount))
                {
                    matchedCount = currentMatchCount;
                    bestSiteTemplate = template;
                    templateListsCount =currentTemplateListsCount;
                }
            }

			// This is null only when the name filter left no templates, since otherwise
			// templates[0] was already taken.
			if (bestSiteTemplate == null)
			{
				bestSiteTemplate = GetBestMatch(site.TemplateId, (uint)itemOpts.Language.LanguageId, allTemplates);
			}

			if (bestSiteTemplate != null)
			{
				// The language comes from the chosen template, not from itemOpts, and both are
				// written in one call.
				var language = ((SPS2003InfoStore)options.Target.InfoStore).GetLanguageById((int)bestSiteTemplate.LanguageID);
				itemOpts.UpdateSiteTemplateAndLanguage(bestSiteTemplate, language);
			}
		}

		/// <summary>
		/// Returns null for an empty list, and the sole entry for a one-item list, before any
		/// language or visibility test. Otherwise it narrows to templates in languageId, or keeps
		/// all when none match. It then returns a visible STS#1; failing that, the visible template
		/// with sourceTemplateId that has the most auto-created lists; failing that, the first
		/// STS#0, hidden or not; otherwise null.
		/// </summary>
		public SPS2003SiteTemplate GetBestMatch(int sourceTemplateId, uint languageId, IList<SPS2003SiteTemplate> targetTemplates)
		{
			if (targetTemplates.Count == 0)
				return null;

			if (targetTemplates.Count == 1)
				return targetTemplates[0];

			List<SPS2003SiteTemplate> templatesList = new List<SPS2003SiteTemplate>(targetTemplates);
			List<SPS2003SiteTemplate> templates = templatesList.FindAll(delegate (SPS2003SiteTemplate siteTemplate) { return siteTemplate.LanguageID == languageId; });

			if (templates.Count == 0)
				templates = templatesList;

			SPS2003SiteTemplate sts1Template = templates.Find(delegate (SPS2003SiteTemplate t) { return !t.IsHidden && t.Name == "STS#1"; });

			if (sts1Template != null)
				return sts1Template;

			var matchingTemplates = templates.FindAll(delegate (SPS2003SiteTemplate siteTemplate) { return !siteTemplate.IsHidden && siteTemplate.TemplateId == sourceTemplateId; });

			if (matchingTemplates.Count == 0)
				return templates.Find(delegate (SPS2003SiteTemplate template) { return template.Name == "STS#0"; });

			// Sorts by auto-created list count in descending order, so the template creating the
			// most lists comes first; List.Sort is unstable, so tied templates keep no guaranteed
			// order.
			matchingTemplates.Sort(delegate (SPS2003SiteTemplate st1, SPS2003SiteTemplate st2)
			{
				int nrAutoCreates1 = st1.Lists.Count(delegate (SPS2003SiteTemplateList list) { return list.AutoCreated; });

				int nrAutoCreates2 = st2.Lists.Count(delegate (SPS2003SiteTemplateList list) { return list.AutoCreated; });

				return -1 * Comparer<int>.Default.Compare(nrAutoCreates1, nrAutoCreates2);
			});

			if (matchingTemplates.Count > 0)
				return matchingTemplates[0];

			return null;
		}

		/// <summary>
		/// The action has no settings to fill in, so it always counts as complete.
		/// </summary>
		public override bool IsComplete
		{
			get { return true; }
		}

		/// <summary>
		/// Returns a new instance on every access.
		/// </summary>
		public static SetBestWorkspaceTemplate Default
		{
			get { return new SetBestWorkspaceTemplate(); }
		}

		public override double Priority
		{
			get { return 150d; }
		}

		/// <summary>
		/// There is no state to snapshot, so all three edit methods do nothing.
		/// </summary>
		public override void BeginEdit()
		{ }

		public override void EndEdit()
		{ }

		public override void CancelEdit()
		{ }
	}
}
