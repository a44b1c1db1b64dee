/*
 * Copies a source site's quick launch navigation XML onto a target site during a commit. Execution
 * returns false when the source XML is null or empty. Otherwise it logs the source's navigation
 * flags and each hidden subsite or page url with its guid, then assigns the XML to the target.
 * GetProperties saves target and source as id and type-name pairs plus the source store's short
 * type name. SetProperties rebuilds the target from the commit container and the source through
 * the project's source info store and that store's database handler.
 */
using System;
using System.Collections;
using Talnelio.Common;
using Talnelio.DE2.Common;
using Talnelio.DE2.DataAccess;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003.Commands
{
	public class AddQuickLaunchCommand : CommitItemCommand
	{
		private InfoItem _sourceSite;
		public AddQuickLaunchCommand()
		{
		}

		public AddQuickLaunchCommand(SPS2003Site targetSite, InfoItem sourceSite)
			: base(targetSite)
		{
			this._sourceSite = sourceSite;
			// The target site passed to the base constructor also serves as the committed item.
			_commitInfoItem = _infoItem;
		}

		public override string Description => "Updating QuickLaunch of a site";

	    public SPS2003Site TargetSite => FirstItem as SPS2003Site;

	    /// <summary>
	    /// The as cast yields null for a source item that is not an SPS2003Site.
	    /// </summary>
	    public SPS2003Site SourceSite => _sourceSite as SPS2003Site;
	    public string SourceQuickLaunch => SourceSite.QuickLaunch;
	    public bool SourceIncludePageNavigation => SourceSite.IncludePageNavigation;

	    public bool CurrentIncludeSubsites => SourceSite.CurrentIncludeSubsites;

	    public bool CurrentIncludePages => SourceSite.CurrentIncludePages;
	    public bool SourceIncludeSubSiteNavigation => SourceSite.IncludeSubSiteNavigation;
	    public Hashtable ExcludedCurrentNavUrlsWithGuid => SourceSite.ExcludedCurrentNavUrlsWithGuid;

        public bool InheritCurrentNavigation => ((SPS2003Site)_sourceSite).InheritCurrentNavigation;

	    public override CommitCommandType CommandType => CommitCommandType.AddQuickLaunchNavigation;
	    public override ArrayList GetParameters()
	    {
	        var parameters = new ArrayList();
	        if (_infoItem != null)
	        {
	            parameters.Add(FirstItem.InfoStore.GetType().ToString());
	            parameters.Add(FirstItem.InfoStore.Location.ToString());
	            parameters.Add(_infoItem.Url);
	        }
	        return parameters;
	        
	    }
			
		protected override bool ConcreteExecute()
		{
            Log.WriteLine(LogLevel.Trace, this, "The Quick Launch xml of source site is: '{0}'", SourceSite.QuickLaunch);
            if (String.IsNullOrEmpty(SourceQuickLaunch))
            {
                Log.WriteLine(LogLevel.Trace, this, "The quick launch xml found to be null or empty. AddQuickLaunchCommand will not be created for source site: '{0}'", SourceSite.Title);
                return false;
            }

            var sourceSite = this.SourceSite;
            Log.WriteLine(this, "Creating AddQuickLaunchCommand for source site: '{0}'\r\nShow SubSite flag while creating command: {1}\r\nShow Pages flag while creating command: {2}", sourceSite.Title, sourceSite.IncludeSubSiteNavigation, sourceSite.IncludePageNavigation);

            var hashtable = sourceSite.ExcludedCurrentNavUrlsWithGuid;

            IDictionaryEnumerator enumerator = hashtable.GetEnumerator();
            Log.WriteLine(LogLevel.Trace, this, "The hidden subsite and pages for site '{0}' are:", sourceSite.Title);
            while (enumerator.MoveNext())
            {
                Log.WriteLine(LogLevel.Trace, this, "The Url of hidden subsite or page is: '{0}'", enumerator.Key.ToString());
                Log.WriteLine(LogLevel.Trace, this, "The Guid of hidden subsite or page is: '{0}'", enumerator.Value.ToString());
            }
            // Only the XML is copied; the navigation flags and hidden urls are logged but not
            // written to the target here.
            TargetSite.QuickLaunch = sourceSite.QuickLaunch;
            Log.WriteLine(this, "Created AddQuickLaunchCommand for source site: '{0}'", sourceSite.Title);
		    return true;
		}

	    public override ArrayList GetProperties()
		{
			// Index order must match SetProperties: target id, target type, source id, source
			// type, then the source store's short type name used to find the store.
			return new ArrayList(5) {  base.FirstItem.Id.ToString(), base.FirstItem.GetType().ToString(),
				_sourceSite.Id.ToString(),_sourceSite.GetType().ToString(),
				_sourceSite.InfoStore.GetType().Name};
		}

		public override void SetProperties(ArrayList properties, IItemContainer container)
		{
			// Get current info item
			int id = Int32.Parse(properties[0].ToString());
			Type type = GetType().Assembly.GetType(properties[1].ToString());

			SPS2003Site parentSite = (SPS2003Site)container.GetInfoItemByDbId(id, type);
		    _infoItem = parentSite;
            _commitInfoItem = _infoItem;

            // Get source info item
		    id = Int32.Parse(properties[2].ToString());
			type = GetType().Assembly.GetType(properties[3].ToString());
			string storeType = properties[4].ToString();

            // The source site lives in the source store rather than the commit container, so it is
            // fetched through that store's database handler.
            InfoStore sourceInfoStore = parentSite.InfoStore.InfoProject.GetInfoStoreByType(storeType, InfoStoreLocation.Source);
		    // When the store or its handler is missing the method returns early and the source
		    // site stays as it was, which is null for a command built with the parameterless
		    // constructor.
		    if (sourceInfoStore == null)
		        return;


		    InfoStoreDbHandler storeDbHandler;
		    parentSite.InfoStore.InfoProject.StoresDbHandlers.TryGetValue(sourceInfoStore, out storeDbHandler);
            
		    if (storeDbHandler == null)
		        return;

		    this._sourceSite = (SPS2003Site)storeDbHandler.GetInfoItemByDbId(id, type);
		}
	}
}
