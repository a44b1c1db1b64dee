/*
 * Deploys a set of source items into a SharePoint target, which must be a site, folder or virtual
 * server. ConcreteExecute records one source/target URL entry per source and prepares security
 * mappings when the target store can update security. It then runs a DeployWizard over the items,
 * and, unless deploying as a delta migration, merges the URL entries into an XML file in the
 * project folder. HandleUnDeployableItems classifies items that cannot be deployed, using
 * GetUnDeployableItems (recursive) and GetUndropableItems (top level only). It then asks the user,
 * or auto-answers, whether to drop those items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

using Talnelio.Common;
using Talnelio.Common.Commands;

using Talnelio.DE2.SPS2003.Wizards;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;


namespace Talnelio.DE2.SPS2003
{
	public class StartDeployToSPSCommand : Command
	{
	    private TargetInformation targetInfoForm;
	    private readonly InfoItemCollection _sources ;
        private readonly CompositeInfoItem _target;
        /// <summary>
        /// This field is static, so the warning window is shared by every instance.
        /// HandleUnDeployableItems closes and disposes the previous window before opening a new
        /// one.
        /// </summary>
        static private InfoItemsMessageNavigationForm _navigationDlg;
		
		protected  Talnelio.Common.SPS2003Handler.ISPSContentsManager _contentsManager;

        public StartDeployToSPSCommand(InfoItemCollection sources, CompositeInfoItem target)
		{
			if(sources == null)
			{
				throw new ArgumentNullException("sources");
			}
            if (target == null)
			{
				throw new ArgumentNullException("target");
			}
            // Any other kind of target throws ArgumentException, so later code can assume one of
            // these three types.
            if (!(target is SPS2003Site) && !(target is SPS2003Folder) && !(target is SPS2003VirtualServer))
			{
				throw new ArgumentException("target");
			}

			this._sources = sources;
			this._target = target;
		}

		public override bool CanExecuteAsync
		{
			get{return false;}
		}

		public override string Description
		{
			get{return "Deploy to SharePoint" ;}
		}

		/// <summary>
		/// Only the first source's store is checked for readiness and location. The other sources'
		/// stores are not looked at.
		/// </summary>
		protected override bool ConcreteEnabled
		{
			get
			{
                return (_sources.Count > 0 &&
                        _target.InfoStore.Location == InfoStoreLocation.Target &&
                        _sources[0].InfoStore.Location == InfoStoreLocation.Source &&
                        _target.InfoStore.IsReady &&
                        !_target.InfoStore.IsLoading &&
                        !_target.InfoStore.IsReading &&
                        _sources[0].InfoStore.IsReady &&
                        !_sources[0].InfoStore.IsLoading &&
                        !_sources[0].InfoStore.IsReading &&
                        !_target.IsBroken);
			}
		}

		/// <summary>
		/// The wait cursor stays until just before the wizard runs. The method returns true in
		/// every case that does not throw.
		/// </summary>
		protected override bool ConcreteExecute()
		{
			Cursor.Current = Cursors.WaitCursor;
             
			InfoItemCollection selectedItems = new InfoItemCollection() ;

			List<RootDeploySourceTargetInfo> relativeInfo = new List<RootDeploySourceTargetInfo>();

		    foreach (var source in _sources)
		    {
		        selectedItems.Add(source);
		        // TargetUrl is left empty here. SourceUrl comes from UrlForReports and is the key
		        // used later to merge with entries already saved in the file.
		        RootDeploySourceTargetInfo sourceTargetInfo = new RootDeploySourceTargetInfo
		        {
		            SourceUrl = source.UrlForReports,
		            TargetParentUrl = _target.Url,
		            TargetUrl = string.Empty
		        };
		        relativeInfo.Add(sourceTargetInfo);
		    }

            // This dictionary is handed to the wizard empty; nothing in this method fills it.
            var badItems = new Dictionary<InfoItem, string>();
            var e = _target.InfoStore.InfoStoreSecurity;
            SecurityEntityMapping entitiesMapping = null;
            PermissionMapping permissionMapping = null;
            SecurityGroupsMapping groupsMapping = null;
            // selectedItems holds the same items as _sources. When there are none, no wizard runs,
            // but the specification file is still written below.
            if (selectedItems.Count > 0)
            {
                InfoStoreSecurity sourceInfoStoreSecurity = selectedItems[0].InfoStore.InfoStoreSecurity;
                // When the target store cannot update security, all three mappings stay null and
                // are passed to the wizard as null.
                if (_target.InfoStore.CanUpdateSecurity)
			    {
			        // A stored mapping is cloned before it goes to the wizard. Without one, a new
			        // mapping is built between the source and target security.
			        var securityEntityMapping = e.GetEntitiesMapping(selectedItems[0].InfoStore);
			        if (securityEntityMapping != null)
			        {
			            entitiesMapping = (SecurityEntityMapping)securityEntityMapping.Clone();
			        }
			        else
			        {
			            entitiesMapping = new SecurityEntityMapping(sourceInfoStoreSecurity, e);
			        }

			        var securityEpermissionMapping = e.GetPermissionMapping(sourceInfoStoreSecurity.InfoStore);
			        if (securityEpermissionMapping != null)
			        {
			            permissionMapping = securityEpermissionMapping.Clone() as PermissionMapping;
			        }
			        else
			        {
			            permissionMapping = new PermissionMapping(sourceInfoStoreSecurity, e);
			        }

			        var securityGroupsMapping = e.GetGroupsMapping(sourceInfoStoreSecurity.InfoStore);
			        if (securityGroupsMapping != null)
			        {
			            groupsMapping = securityGroupsMapping.Clone() as SecurityGroupsMapping;
			        }
			        else
			        {
			            groupsMapping = new SecurityGroupsMapping(sourceInfoStoreSecurity, e);
			        }
			    }

                // Run a wizard
                DeployWizard wizard = new DeployWizard(selectedItems, _target, entitiesMapping, permissionMapping, groupsMapping, badItems);
                // The cursor is reset before RunWizard so the wizard's UI is not shown with the
                // wait cursor.
                Cursor.Current = Cursors.Default;
                wizard.RunWizard();
                // Terminate is called only after RunWizard returns.
                wizard.Terminate();
            }

		    // The folder is created on demand, and the file name is fixed. Each run therefore
		    // reads and rewrites the same file.
		    if (!Options.OptionDeployAsDeltaMigration)
		    {
		        // create and fill source target info and save into file in workingfolder
                string specFolder = Path.Combine(_target.InfoStore.InfoProject.ProjectFolder, "SpecificationFiles");
		        if (!Directory.Exists(specFolder))
		        {
		            Directory.CreateDirectory(specFolder);
		        }

		        string fullPath = Path.Combine(specFolder, "RootDeploySourceTargetInfo.xml");
		        if (File.Exists(fullPath))
		        {
		            XmlSerializer serializer = new XmlSerializer(typeof(List<RootDeploySourceTargetInfo>));
		            StreamReader fileReader = new StreamReader(fullPath);
		            var deserializeObject = (List<RootDeploySourceTargetInfo>)serializer.Deserialize(fileReader);
		            fileReader.Close();
		            // Saved entries are appended only when their SourceUrl is absent from this
		            // run, so the current run wins on duplicates. Example: the file holds A and B,
		            // this run has A; the result is the new A followed by the old B.
		            foreach (var info in deserializeObject)
		            {
		                if (!relativeInfo.Any(x => x.SourceUrl == info.SourceUrl))
		                {
		                    relativeInfo.Add(info);
		                }
		            }
		            // The old file is removed and then recreated below with the merged list.
		            File.Delete(fullPath);
		        }

		        XmlSerializer formatter = new XmlSerializer(typeof(List<RootDeploySourceTargetInfo>));
		        FileStream fs = File.Create(fullPath);
		        formatter.Serialize(fs, relativeInfo);
		        fs.Close();
		    }

            return true;
		}

        /// <summary>
        /// Returns true when deployment can go on with the items that remain, and false when the
        /// user backs out or the warning window is shown instead. allBadItems starts empty and is
        /// filled only on the paths that merge the three dictionaries.
        /// </summary>
        bool HandleUnDeployableItems(InfoItemCollection items, out Dictionary<InfoItem, string> allBadItems)
        {
            var badItems = new Dictionary<InfoItem, string>();
            var badComposites = new Dictionary<InfoItem, string>();
            allBadItems = new Dictionary<InfoItem, string>(0);            

            Dictionary<InfoItem, string> unDropableItems = new Dictionary<InfoItem, string>();
            GetUnDeployableItems(items, badItems, badComposites);
            GetUndropableItems(items, unDropableItems);

            // With no problem item of any kind, the method returns true and allBadItems stays
            // empty.
            if (badItems.Count > 0 || unDropableItems.Count > 0 || badComposites.Count > 0)
            {
                // This branch runs when at least one top-level item is neither bad nor a bad
                // composite, and fewer items are undropable than selected. Example: 3 items, 1
                // undropable, none bad enters it; 3 items with 3 undropable goes to the else
                // branch.
                if (!items.AsParallel().All(item => badItems.ContainsKey(item) || badComposites.ContainsKey(item)) && items.Count > unDropableItems.Count)
                {
                    DialogResult dialogResult;
                    // In delta migration or auto-commit mode the answer is Yes without showing a
                    // message box.
                    if(Options.OptionDeployAsDeltaMigration || Utils.AutoCommit)
                    {
                        dialogResult = DialogResult.Yes;
                    }
                    else
                    {
                        dialogResult = Talnelio.DE2.SPS2003.MessageBoxes.MessageBoxManager.Instance.Show(_target.InfoStore.InfoProject.VisualContainer.CurrentForm, "ItemsCannotDeploy");
                    }

                    if (dialogResult == DialogResult.Yes)
                    {
                        foreach (InfoItem item in unDropableItems.Keys)
                        {
                            if (items.Contains(item))
                            {
                                items.Remove(item);
                            }
                        }

                        // ToList snapshots the matches so items is not changed while the parallel
                        // query is still enumerating it.
                        foreach (var item in items.AsParallel().Where(item => badItems.ContainsKey(item) || badComposites.ContainsKey(item)).ToList())
                        {
                            items.Remove(item);
                        }

                        // allBadItems is the badItems instance itself. Later writes overwrite by
                        // key, so a message from unDropableItems replaces an earlier one for the
                        // same item.
                        allBadItems = badItems;
                        foreach (InfoItem item in badComposites.Keys)
                        {
                            allBadItems[item] = badComposites[item];
                        }
                        foreach (InfoItem item in unDropableItems.Keys)
                        {
                            allBadItems[item] = unDropableItems[item];
                        }

                        return true;
                    }
                }
                else//if the selectet sources are source item or composite empty  display the massage "There are no items to deploy"
                {
                    // In automatic modes this path returns true with allBadItems still empty.
                    if (Options.OptionDeployAsDeltaMigration || Utils.AutoCommit)
                    {
                        return true;
                    }
                    DialogResult dialogResult;

                    dialogResult = Talnelio.DE2.SPS2003.MessageBoxes.MessageBoxManager.Instance.Show(_target.InfoStore.InfoProject.VisualContainer.CurrentForm, "NoItemsToDeploy");

                    // Only No returns here. Any other answer falls through to show the warning
                    // window and return false.
                    if (dialogResult == DialogResult.No)
                    {
                        return false;
                    }
                }

                // Reached after a non-Yes answer in the branch above, or a non-No answer in the
                // else branch.
                if (_navigationDlg != null)
                {
                    _navigationDlg.Close();
                    _navigationDlg.Dispose();
                }

                allBadItems = badItems;
                foreach (InfoItem item in badComposites.Keys)
                {
                    allBadItems[item] = badComposites[item];
                }
                foreach (InfoItem item in unDropableItems.Keys)
                {
                    allBadItems[item] = unDropableItems[item];
                }

                // The automatic modes always answer Yes in the first branch and return early in
                // the else branch. So the window below is opened only for an interactive user.
                if (Options.OptionDeployAsDeltaMigration || Utils.AutoCommit)
                {
                    return true;
                }
                _navigationDlg = new InfoItemsMessageNavigationForm(allBadItems, _sources[0].InfoStore,"Warning: Items not deployed", "The following items will not be deployed", _target.InfoStore.InfoProject.VisualContainer.CurrentForm);
                _navigationDlg.Show();

                return false;
            }

            return true;
        }

	    /// <summary>
	    /// This method checks only the given list and does not descend into children. Each item
	    /// gets at most one reason, because every failed check continues the loop. Filtered items
	    /// are skipped.
	    /// </summary>
	    private void GetUndropableItems(IList<InfoItem> items, IDictionary unDeployableItems)
		{
			if(items.Count == 0)
			{
				return ;
			}
            // Counted once before the loop. The cast throws if the target store is not an
            // SPS2003InfoStore.
            int webTemplatesCount = ((SPS2003InfoStore) _target.InfoStore).WssSiteTemplates.Count();
            int areaTemplatesCount = ((SPS2003InfoStore) _target.InfoStore).PortalSiteTemplates.Count();
			int count = items.Count ;
			for(int i = 0 ; i < count ; i++)
			{
				InfoItem item = items[i];

				if(item.IsFiltered)
				{
					continue ;
				}
                
				if(item.IsBroken)
				{	   
					unDeployableItems.Add(item, string.Format("'{0}' was not loaded to source", item.DisplayName));
					continue ;
				}

                if (_target is SPS2003VirtualServer && webTemplatesCount == 0)
                {
                    unDeployableItems.Add(item, "There are no site templates available"); 
                    continue;
                }

                if (_target is SPS2003Area && areaTemplatesCount == 0)
                {
                    unDeployableItems.Add(item, "There are no area templates available");
                    continue;
                }

				if(!_target.CanAcceptCopyOfItem(item)) 
				{
					unDeployableItems.Add(item, string.Format("'{0}' cannot be deployed to '{1}'" ,  item.DisplayName, _target.DisplayName));
				}

			}
		}

		/// <summary>
		/// Walks the list and every composite's children, sharing the same two dictionaries.
		/// Composites go into unDeployableComposites and leaves into unDeployableItems. The result
		/// is false when any item at this level or below is flagged, or when a list is empty. An
		/// empty child list therefore marks its parent as not continuing.
		/// </summary>
		private bool GetUnDeployableItems(IList<InfoItem> items, IDictionary<InfoItem, string> unDeployableItems,
            IDictionary<InfoItem, string> unDeployableComposites)
		{
			if(items.Count == 0)
			{
				return false ;
			}
			bool shouldContinue = true ;
			int count = items.Count ;
			for(int i = 0 ; i < count ; i++)
			{
				InfoItem item = items[i];

                // A "." display name is recorded before the type and filter checks, so it applies
                // to leaves as well as composites. Such an item is not examined further.
                if (item.DisplayName == ".")
                {
                    unDeployableComposites.Add(item, string.Format("Item with Display Name {0} cannot migrate in Target SharePoint" ,item.DisplayName));
                }
                else if (item is CompositeInfoItem)
                {
                    // A filtered composite is skipped together with all of its children.
                    if (item.IsFiltered)
                    {
                        continue;
                    }
                    if (item.IsBroken)
                    {
                        // A broken composite is still checked and its children are still walked,
                        // so CanDeployItem may report it too; only the first reason is kept.
                        unDeployableComposites.Add(item, string.Format("'{0}' was not loaded to source", item.DisplayName));

                        shouldContinue = false;
                    }
                    string message = SPS2003SourceHandler.CanDeployItem(item, _target);
                    if (message != null)
                    {
                        // The ContainsKey guard keeps the first recorded reason, such as the
                        // broken-item message, and prevents Add from throwing on a duplicate key.
                        if (!unDeployableComposites.ContainsKey(item))
                            unDeployableComposites.Add(item, message);
                        shouldContinue = false;
                    }
                    // The same dictionaries are passed down, so nested problems end up in the
                    // caller's collections.
                    if (!GetUnDeployableItems(((CompositeInfoItem)item).Children, unDeployableItems, unDeployableComposites))
                    {
                        shouldContinue = false;
                    }


                }
                else
				{
					InfoItem infoItem = item as InfoItem ;
					if (infoItem == null || infoItem.IsFiltered )
					{
						continue ;
					}
				    // A broken leaf is still passed to CanDeployItem, but that message is recorded
				    // only if no reason is already stored.
				    if (infoItem.IsBroken)
				    {
                        unDeployableItems.Add(item, string.Format("'{0}' was not loaded to source", infoItem.DisplayName));

						shouldContinue = false ;
					}
				    string message = SPS2003SourceHandler.CanDeployItem(item, _target)  ;
					if(message != null)
					{
						if (!unDeployableItems.ContainsKey(item))
							unDeployableItems.Add(item, message) ;
						shouldContinue = false ;
					}
				}

			}
			// HandleUnDeployableItems ignores this result and reads only the dictionaries.
			return shouldContinue ;
		}
	}
}
