/*
 * Sets the SharePoint object type an item will be deployed as and fills in the item's deployment
 * options around that choice. ConcreteExecute first checks that the type is legal beneath the
 * parent's chosen target type, or beneath the deploy target when there is no parent. It creates
 * the item's CompositeDeploymentOptions if missing, and an illegal type marks the item as not
 * deployed. It then maps a requested site or folder type to a concrete type that fits the parent,
 * copies title, description and navigation defaults, and picks a language and site template from
 * the target store. For a top-level item deployed to a virtual server, it also builds the new URL.
 * The type is serialized by display name, and BeginEdit/CancelEdit/EndEdit snapshot and restore
 * it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

using Talnelio.Common;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Utils = Talnelio.DE2.SPS2003.DeploymentRuleEngine.Utils;

namespace Talnelio.DeploymentRuleEngine.Actions
{
    [DataContract(Name = "DeployAs", Namespace = "DRE")]
    [RulePartUsage(MaxInstances = 1)]
    [RuleEditor("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.SetDeployAsTypeEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null", "")]
    public class SetDeployAsType : DeploymentAction
    {
        #region Instance Fields

        /// <summary>
        /// The requested deployment type. Null makes IsComplete false, and FlatDeploy below also
        /// keys on a null type.
        /// </summary>
        private Type _type;
        private Data _data;
        private bool _inEdit = false;

        #endregion Instance Fields


        #region Constructors
        public SetDeployAsType(Type type)
        {
            _type = type;
        }
        #endregion Constructors


        #region ------------------ Overriden Implementation ------------------
        protected override
        void ConcreteExecute(DE2.SPS2003.DeployItemsOptions options, InfoItem item)
        {
            CompositeInfoItem ciItem = item as CompositeInfoItem;
            CompositeDeploymentOptions cdOptions = options[ciItem];
            bool targetTypeOK = true; // Am I legal to be deployed under my parent?

            // With no parent, or a parent that has no options yet, legality is checked against the
            // deploy target's own type rather than a parent's chosen target type.
            if (item.Parent == null || options[item.Parent] == null)
            {
                if (Utils.IsLegalDeploymentType(options.Target.GetType(), _type) == false)
                    targetTypeOK = false;
            }
            else
            {
                if (Utils.IsLegalDeploymentType(options[item.Parent].TargetType, _type) == false)
                    targetTypeOK = false;
            }

            // Options are created and stored before the legality result is applied, so a rejected
            // item still gets an entry, marked as not deployed.
            if (cdOptions == null)
            {
                cdOptions = new CompositeDeploymentOptions(options, ciItem);
                options[ciItem] = cdOptions;
            }



            if (targetTypeOK == false)
            {
                cdOptions.TargetType = typeof(IDoNotDeployOption);
                return;
            }

            // A generic site type becomes the site kind that fits its parent. Under a virtual
            // server it becomes a root web site, under a root or ordinary web site an ordinary web
            // site, and under an area an area. For example, a parent chosen as SPS2003RootWss
            // yields SPS2003Wss.
            if (_type == typeof(SPS2003Site))
            {
                if (item.Parent == null || options[item.Parent] == null)
                {
                    if (options.Target is SPS2003VirtualServer)
                        cdOptions.TargetType = typeof(SPS2003RootWss);
                    else if (options.Target is SPS2003Wss)
                        cdOptions.TargetType = typeof(SPS2003Wss);
                    else if (options.Target is SPS2003Area)
                        cdOptions.TargetType = typeof(SPS2003Area);
                    else
                        cdOptions.TargetType = _type;
                }
                else
                {
                    CompositeDeploymentOptions parentOptions = options[item.Parent];
                    if (parentOptions.TargetType == typeof(SPS2003Wss) ||
                        parentOptions.TargetType == typeof(SPS2003RootWss))
                    {
                        cdOptions.TargetType = typeof(SPS2003Wss);
                    }
                    else if (parentOptions.TargetType == typeof(SPS2003Area))
                    {
                        cdOptions.TargetType = typeof(SPS2003Area);
                    }
                    else
                    {
                        cdOptions.TargetType = _type;
                    }
                }
            }
            else if (_type == typeof(SPS2003Folder))
            {
                // A folder placed directly under a virtual server or a site type becomes a list.
                // Anywhere else it keeps the requested folder type.
                if (item.Parent == null || options[item.Parent] == null)
                {
                    if (options.Target is SPS2003VirtualServer ||
                        Utils.IsSiteType(options.Target.GetType()))
                    {
                        cdOptions.TargetType = typeof(SPS2003List);
                    }
                    else
                    {
                        cdOptions.TargetType = _type;
                    }
                }
                else
                {
                    if (Utils.IsSiteType(options[item.Parent].TargetType))
                    {
                        cdOptions.TargetType = typeof(SPS2003List);
                    }
                    else
                    {
                        cdOptions.TargetType = _type;
                    }
                }
            }
            else
            {
                cdOptions.TargetType = _type;
            }

            cdOptions.Title = item.DisplayName;
            cdOptions.Description = item.Description;
            cdOptions.DefaultTitle = item.DisplayName;

            // Flat deploy is inherited from the parent's options when they exist, and is also
            // turned on when no type was set.
            if (options[item.Parent] != null)
                cdOptions.FlatDeploy = options[item.Parent].FlatDeploy || _type == null;
            else
                cdOptions.FlatDeploy = _type == null;

            cdOptions.DeployChildren = true;
            cdOptions.DeployDocuments = true;
            // The following 3 SPS03 Site properties are used as default options.
            if (ciItem is SPS2003Site)
            {
                cdOptions.InheritNavigation = ((SPS2003Site)ciItem).InheritNavigation;
                cdOptions.OnTopNavigationBar = ((SPS2003Site)ciItem).OnTopNavigationBar;
                cdOptions.OnQuickLaunch = ((SPS2003Site)ciItem).OnQuickLaunch;
            }

            if (item is SPS2003BaseList)
            {
                cdOptions.EnableQuickLaunch = ((SPS2003BaseList)item).EnableQuickLaunch;
            }

            // The target store supplies the languages and templates used below. A target whose
            // store is not an SPS2003InfoStore stops execution with an exception.
            SPS2003InfoStore targetStore = options.Target.InfoStore as SPS2003InfoStore;
            if (targetStore == null)
                throw new NullReferenceException("targetStore");

            // -1 means no language was found, and the target-language lookup below is skipped in
            // that case.
            int languageId = -1;

            if (ciItem is SPS2003Site && ((SPS2003Site)ciItem).Language != null)
            {
                languageId = ((SPS2003Site)ciItem).Language.LanguageId;
            }
            else if (ciItem.InfoStore is SPS2003InfoStore)
            {
                // Walks up from the item itself to the nearest SPS2003Wss ancestor and takes its
                // language only if that ancestor is also a site. The walk ends with null at the
                // root when there is none.
                CompositeInfoItem parent = ciItem;
                while (parent != null && (parent is SPS2003Wss) == false)
                    parent = parent.Parent;

                if (parent != null &&
                    parent is SPS2003Site &&
                    ((SPS2003Site)parent).Language != null)
                {
                    languageId = ((SPS2003Site)parent).Language.LanguageId;
                }
            }

            if (languageId != -1)
            {
                // The source language is matched by id in the target store's collection. If the
                // target has no such language, Language stays unset.
                foreach (SPS2003Language language in targetStore.LanguageCollection)
                {
                    if (language.LanguageId == languageId)
                    {
                        cdOptions.Language = language;
                        break;
                    }
                }
            }

            // Area targets, and types the IsOrParentOfType test accepts, get a template fetched by
            // name. Other site types choose from the store's template list below.
            if (SPS2003Area.IsOrParentOfType(cdOptions.TargetType))
            {
                // We need only the first template which   
                // contains SPSTOPIC as it's name, for Areas
                cdOptions.Template = targetStore.GetSiteTemplateByName("SPSTOPIC#0", true, -1);
            }
            else if (
                cdOptions.TargetType == typeof(SPS2003Site) ||
                cdOptions.TargetType == typeof(SPS2003RootWss) ||
                cdOptions.TargetType == typeof(SPS2003Wss))
            {
                IEnumerable<SPS2003SiteTemplate> templates = targetStore.SiteTemplates;
                SPS2003SiteTemplate defTemplate = null;

                if (templates.Any())
                {
                    // Takes the first visible, non-portal template in the item's language. Failing
                    // that, the first visible, non-portal template, and failing that, the store's
                    // first template.
                    foreach (SPS2003SiteTemplate template in templates)
                    {
                        if (template.IsHidden == false && template.IsPortal == false)
                        {
                            if (cdOptions.Language != null && template.LanguageID == cdOptions.Language.LanguageId)
                            {
                                defTemplate = template;
                                break;
                            }

                            // Keeps the first visible, non-portal template as a fallback while the
                            // loop keeps looking for one in the item's language.
                            if (defTemplate == null)
                                defTemplate = template;
                        }
                    }

                    if (defTemplate == null)
                        defTemplate = templates.FirstOrDefault();
                }

                cdOptions.Template = defTemplate;

                // With no template found, the item is marked as not deployed rather than left
                // without a template.
                if (cdOptions.Template == null)
                {
                    cdOptions.TargetType = typeof(IDoNotDeployOption);
                }
            }

            // Url
            if (options.Target is SPS2003VirtualServer)
            {
                // URL building applies only to items at the top of the deployment, those whose
                // parent has no options.
                if (cdOptions.Item.Parent == null || options[cdOptions.Item.Parent] == null)
                {
                    // The item's display name is the default last URL segment. It is replaced
                    // below by the last segment of a SharePoint source URL.
                    string machineName = cdOptions.Item.DisplayName;
                    if (cdOptions.Item.SourceItem != null &&
                        cdOptions.Item.SourceItem.InfoStore != null &&
                        InfoStoreUtility.GetInfoStoreGenericType(cdOptions.Item.SourceItem.InfoStore) == InfoStoreGenericType.SharePoint)
                    {
                        char urlSeparator = cdOptions.Item.SourceItem.InfoStore.UrlSeparator;
                        if (!string.IsNullOrEmpty(cdOptions.Item.Url))
                        {
                            int serverNameStart = cdOptions.Item.Url.IndexOf("://");

                            if (serverNameStart != -1)
                                serverNameStart = serverNameStart + 3;

                            int sepIndex =
                                cdOptions.Item.Url.LastIndexOf(urlSeparator, cdOptions.Item.Url.Length - 1, cdOptions.Item.Url.Length - serverNameStart);

                            if (sepIndex != -1)
                            {
                                machineName = cdOptions.Item.Url.Substring(sepIndex + 1);
                            }
                        }
                    }

                    // The managed path defaults to "sites" unless a matching included path is
                    // found below.
                    string defaultIncludedPath = "sites";

                    if (((SPS2003VirtualServer)options.Target).IncludedPaths.Length > 0)
                    {
                        // Looks for an included path whose name, trimmed with StringSplits.Slash
                        // and followed by "/", equals "sites/". The comparison is exact and
                        // case-sensitive.
                        Prefix prefix = Array.Find(((SPS2003VirtualServer)options.Target).IncludedPaths, delegate(Prefix expPrefix)
                        {
                            return string.Compare(
                                expPrefix.Name.Trim(StringSplits.Slash) + "/", "sites/") == 0;
                        });

                        if (prefix == null)
                        {
                            // Without a matching included path, the URL is the target URL,
                            // separator, "sites", separator and name.
                            cdOptions.NewUrl = string.Format(CultureInfo.CurrentCulture,
                                "{0}{1}sites{2}{3}",
                                options.Target.Url,
                                targetStore.UrlSeparator,
                                targetStore.UrlSeparator,
                                machineName
                                );
                        }
                        else
                        {
                            // With a match, the trimmed prefix name is used in the URL and also
                            // stored as IncludedPath.
                            cdOptions.NewUrl = options.Target.Url +
                                targetStore.UrlSeparator.ToString() +
                                prefix.Name.Trim(StringSplits.Slash) +
                                targetStore.UrlSeparator.ToString() + machineName;

                            defaultIncludedPath = prefix.Name.Trim(StringSplits.Slash);
                        }
                    }
                    else
                    {
                        cdOptions.NewUrl = string.Format(CultureInfo.CurrentCulture,
                            "{0}{1}sites{2}{3}",
                            options.Target.Url,
                            targetStore.UrlSeparator,
                            targetStore.UrlSeparator,
                            machineName
                            );
                    }


                    cdOptions.IncludedPath = defaultIncludedPath;
                }
            }
        }
        #region IRulePart Member
        public override bool IsComplete
        {
            get
            {
                // Completeness only requires a type. Legality against the target is checked when
                // the action executes.
                return _type != null;
            }
        }
        #endregion IRulePart Member

        /// <summary>
        /// The type is serialized as its display name and mapped back through Utils on
        /// deserialization. Setting the same type again returns early.
        /// </summary>
        [DataMember(Name = "Type")]
        public string TypeName
        {
            get
            {
                return Utils.GetTypeDisplayName(_type);
            }
            set
            {
                Type newType = Utils.GetTypeFromDisplayName(value);

                if (newType == _type)
                    return;

                _type = newType;
            }
        }

        public static SetDeployAsType Default
        {
            get
            {
                return new SetDeployAsType(null);
            }
        }
        public override double Priority
        {
            get { return 0; }
        }
        #region IEditableRulePart Members
        private struct Data
        {
            internal Type type;
        }

        public override void BeginEdit()
        {
            if (_inEdit)
                return;

            _data = new Data();
            // Only the type is snapshotted, which is all CancelEdit needs to restore.
            _data.type = _type;
            _inEdit = true;
        }

        public override void EndEdit()
        {
            if (_inEdit == false)
                return;

            _data = new Data();
            _inEdit = false;
            RaiseActionModified();
        }

        public override void CancelEdit()
        {
            if (_inEdit == false)
                return;

            // Restores the type saved by BeginEdit, discarding any change made through TypeName
            // since then.
            _type = _data.type;
            _data = new Data();

            _inEdit = false;
            RaiseActionModified();
        }
        #endregion IEditableRulePart Members
        #endregion ------------------ Overriden Implementation ------------------
    }
}
