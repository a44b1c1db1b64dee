/*
 * Creates a new area under a target area, with a name no sibling uses and a temporary URL under
 * the root site built from a fresh GUID. Execution builds the area with the resolved site
 * template. It then creates each auto-created list of the template that is not root-only, and adds
 * an Area Listings list last. GetProperties and SetProperties persist the target, name, GUID and
 * template so that a restored command can find the already created area. Refresh copies the
 * parent, name and URL back from the created area.
 */
using System;
using System.Collections;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using Talnelio.DE2.DataAccess;
using Talnelio.Common.Commands;

namespace Talnelio.DE2.SPS2003
{
  public class CreateSPS2003AreaCommand : CommitItemCommand, ICreateSPS2003ObjectCommand
  {
    private string _areaName;
    private string _areaUrl;
    private SPS2003DocumentLibrary _docLib;
    /// <summary>
    /// The GUID part of the temporary URL, kept so that SetProperties can rebuild that URL.
    /// </summary>
    private string _guid;
    private SPS2003Area _newArea;
    private readonly SPS2003Language _language;
    private SPS2003Area _targetArea;
    private SPS2003SiteTemplate _template;

    public CreateSPS2003AreaCommand() { }

    /// <summary>
    /// Defaults to the SPSTOPIC#0 template and the target area's language.
    /// </summary>
    public CreateSPS2003AreaCommand(SPS2003Area targetArea, String areaName)
      : this(targetArea, areaName, "SPSTOPIC#0", targetArea.Language)
    {
    }

    public CreateSPS2003AreaCommand(SPS2003Area targetArea, String areaName,
                                    string templateName, SPS2003Language language)
      : base(targetArea)
    {
      this._targetArea = targetArea;
      this._language = language;
      // The name is first made valid for the store's server version and becomes the base for
      // numbered suffixes.
      areaName = SPSUtils.GetValidSPSSiteName(areaName, this._targetArea.InfoStore.ServerVersionNumber);
      this._areaName = areaName;
      int i = 1;
      // Suffixes are appended to the base rather than to the last try and compared to every child
      // ignoring case. With children News and News1, the name becomes News2.
      while (true)
      {
        bool exists = false;
        foreach (InfoItem item in targetArea)
        {
          if (string.Compare(item.Name, this._areaName, true) == 0)
          {
            exists = true;
            break;
          }
        }
        if (!exists)
        {
          break;
        }
        this._areaName = areaName + (i++);
      }
      this._guid = Guid.NewGuid().ToString();
      this._areaUrl = ((SPS2003Area)_targetArea.GetRootSite()).Url + "/tmp_url_" + this._guid;
      // If the template cannot be found, this constructor throws, so a command built here always
      // has a template.
      this._template = this._targetArea.InfoStore.GetSiteTemplateByName(templateName, true, -1);

      if (this._template == null)
      {
        throw new DEUnexpectedException("template");
      }
    }

    public override string Description{get { return "Creating new Area"; } }

    public override CommitCommandType CommandType{get { return CommitCommandType.Create; } }

    public SPS2003Area NewArea{get { return this._newArea; }}

    public SPS2003DocumentLibrary AutoCreatedDoclib{get { return _docLib; } }

    /// <summary>
    /// Returns true and copies parent, name and URL from the created area when any of them differs
    /// from the cached values. The new area must already be set by ConcreteExecute or
    /// SetProperties.
    /// </summary>
    bool ICreateSPS2003ObjectCommand.Refresh()
    {
      if (!ReferenceEquals(this._targetArea, this._newArea.Parent) ||
          this._areaName != this._newArea.Name ||
          this._areaUrl != this._newArea.Url)
      {
        this._targetArea = (SPS2003Area)_newArea.Parent;
        this._areaName = this._newArea.Name;
        this._areaUrl = this._newArea.Url;
        return true;
      }
      return false;
    }

    public InfoItem CreatedItem{get { return this._newArea; } }

    protected override bool ConcreteExecute()
    {
      // A second uniqueness pass compares the name case-sensitively with the titles of sibling
      // areas only, using the same numbering scheme.
      int i = 1;
      String itemPrefix = this._areaName;
      while (true)
      {
        bool exists = false;
        foreach (InfoItem item in this._targetArea)
        {
          if (item is SPS2003Area && ((SPS2003Area)item).Title == _areaName)
          {
            exists = true;
            break;
          }
        }
        if (!exists)
        {
          break;
        }
        this._areaName = itemPrefix + (i++);
      }

      this._newArea = new SPS2003Area(this._targetArea, this._language, this._areaUrl, this._areaUrl, this._areaName);
      this._newArea.RootSiteId = Guid.Empty;
      this._newArea.Template = this._template;
      if (this._template != null)
      {
        this._newArea.TemplateName = this._template.Name;
      }
      // The new area is the item this command commits.
      this._commitInfoItem = this._newArea;

      var infoStore = this._newArea.InfoStore;

      #region create autocreated 2003 Lists in the Site

      

      foreach (SPS2003SiteTemplateList list in this._newArea.Template.Lists)
      {
        // The URL segment is the list's Url trimmed of separators, or its Title when that is
        // empty. A Url of /Shared Documents/ with a '/' separator gives Shared Documents.
        String urlPageOrFolder = list.Url == null || list.Url.Trim(infoStore.UrlSeparator).Length == 0
            ? list.Title
            : list.Url.Trim(infoStore.UrlSeparator);

        // Lists marked root-only or not auto-created are skipped.
        if (!list.RootWebOnly && list.AutoCreated)
        {
          // Each list gets its own property set, created from the template list.
          var propertySet = this._newArea.InfoStore.CreatePropertySet(list);
          var par = new ListCreationParamsStruct
          {
            allowMultipleResponses = list.AllowMultipleResponses,
            automaticallyCreated = true,
            baseType = list.BaseType,
            canListBeDeleted = list.CanBeDeleted,
            childrenPropertySet = propertySet,
            contentApproval = list.ContentApproval,
            description = !String.IsNullOrEmpty(list.Description) ? list.Description : String.Empty,
            enableMinorVersion = list.SupportMinorVersions,
            enableQuickLaunch = list.EnableQuickLaunch,
            featureId = list.FeatureId,
            guid = Guid.Empty,
            infoStore = infoStore,
            parent = this._newArea,
            requireCheckout = list.RequireCheckOut,
            serverTemplate = list.Type,
            supportContentType = false,
            propertySet = null,
            supportFolders = list.SupportFolders,
            supportsAttachments = list.AllowAttachments,
            supportsVersions = list.SupportsVersions,
            url = this._newArea.Url + infoStore.UrlSeparator + urlPageOrFolder,
            title = list.Title
          };

          // The list is named by its title and falls back to the template's Name when the title is
          // empty.
          if (String.IsNullOrEmpty(list.Title))
          {
            par.name = list.Name;
          }
          else
          {
            par.name = list.Title;
          }


          SPS2003List.CreateList(par, list.BaseType, list.Type);

          // The list's property set is made visible if it came out hidden.
          if (propertySet.IsHidden)
          {
            propertySet.IsHidden = false;
          }
        }
      }

      #endregion

      #region create area listing

      // Each new area also gets an Area Listings list, bound to the store's area listings property
      // set and created after the template lists.
      var parameters = new ListCreationParamsStruct
                       {
                         automaticallyCreated = true,
                         baseType = -1,
                         canListBeDeleted = false,
                         contentApproval = false,
                         supportsAttachments = false,
                         supportsVersions = false,
                         infoStore = infoStore,
                         parent = this._newArea,
                         name = "Area Listings",
                         propertySet = null,
                         url = Talnelio.Common.SPS2003Handler.AreaListing.BuildAreaListingUrl(_newArea.Url),
                         serverTemplate = 2147483390,
                         supportFolders = false,
                         enableMinorVersion = false,
                         enableQuickLaunch = true,
                         supportContentType = false,
                         allowMultipleResponses = false,
                         childrenPropertySet = _newArea.InfoStore.AreaListingsPropertySet,
                         guid = Guid.Empty,
                         featureId = Guid.Empty,
                         description = string.Empty,
                         requireCheckout = false,
                         title = "Area Listings"
                       };

      SPS2003List.CreateList(parameters, -1, -2);

      #endregion

      return true;
    }

    public override ArrayList GetProperties()
    {
      // Stored order is target id, target type full name, new area name, GUID and template name,
      // matching the indexes SetProperties reads. The new area must already be set.
      return new ArrayList(5)
             {
               this._targetArea.Id.ToString(),
               this._targetArea.GetType().ToString(),
               this._newArea.Name,
               this._guid,
               this._template.Name
             };
    }

    public override void SetProperties(ArrayList properties, IItemContainer container)
    {
      int targetAreaId = int.Parse(properties[0].ToString());
      // The target type is resolved by full name within this assembly.
      Type tt = GetType().Assembly.GetType(properties[1].ToString());
      this._targetArea = (SPS2003Area)container.GetInfoItemByDbId(targetAreaId, tt);
      this._areaName = properties[2].ToString();
      this._guid = properties[3].ToString();
      // The temporary URL is rebuilt from the target area's URL and the stored GUID.
      this._areaUrl = _targetArea.Url + "/tmp_url_" + this._guid;

      // The created area is found among the target's children by exact, case-sensitive name, and
      // the method throws if none matches.
      foreach (InfoItem item in this._targetArea)
      {
        if (item is SPS2003Area && item.Name.CompareTo(this._areaName) == 0)
        {
          this._newArea = (SPS2003Area)item;
          break;
        }
      }

      if (this._newArea == null)
      {
        throw new DEUnexpectedException("newArea");
      }

      this._commitInfoItem = this._newArea;
      this._infoItem = this._newArea.Parent;
      String template;
      // With four or fewer entries, the default template name is used.
      if (properties.Count <= 4)
      {
        template = "SPSTOPIC#0";
      }
      else
      {
        template = properties[4].ToString();
      }
      this._template = this._newArea.InfoStore.GetSiteTemplateByName(template, true, -1);

      if (this._template == null)
      {
        throw new DEUnexpectedException("template");
      }
    }

    public override ArrayList GetParameters()
    {
      // Store type, location and parent URL are added when an item is set, then the area name,
      // then the template name when it is known.
      ArrayList parameters = new ArrayList();
      if (_infoItem != null)
      {
        parameters.Add(FirstItem.InfoStore.GetType().ToString());
        parameters.Add(FirstItem.InfoStore.Location.ToString());
        parameters.Add(this._infoItem.Url);
      }
      parameters.Add(this._areaName);

      if (this._template != null)
      {
        parameters.Add(this._template.Name);
      }
      return parameters;
    }
  }
}
