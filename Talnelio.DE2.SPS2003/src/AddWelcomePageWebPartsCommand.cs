/*
 * Copies the welcome page of a source site onto a target site as a commit step. When it executes,
 * it clones each source welcome-page web part into the target and then copies the welcome page
 * URL. GetProperties and SetProperties store and restore both sites by database id and type name,
 * plus a committed web-parts string. The restored list may hold only four entries. Changing
 * CommittedWebParts to a different value notifies the target's store through
 * ModifyCommandExecuted.
 */
namespace Talnelio.DE2.SPS2003
{
    using Talnelio.Common.SPS2003Handler;
    using Talnelio.DE2.BusinessLogic;
    using System;
    using System.Collections;

    public class AddWelcomePageWebPartsCommand : CommitItemCommand
    {
        private InfoItem _sourceSite;
        private string _committedWebParts;

        public AddWelcomePageWebPartsCommand() { }

        public AddWelcomePageWebPartsCommand(CompositeInfoItem targetComposite, InfoItem sourceSite)
            : base(targetComposite)
        {
            // The check runs only after the base constructor has already been given
            // targetComposite.
            if (targetComposite == null)
                throw new NullReferenceException("targetComposite");

            _sourceSite = sourceSite;
            _commitInfoItem = _infoItem;
            _committedWebParts = string.Empty;
        }

        public override string Description
        {
            get { return "Add web parts to welcome page"; }
        }

        public override ArrayList GetProperties()
        {
            // Entry order is [0] target id, [1] target full type name, [2] source id, [3] source
            // full type name, [4] committed web parts; SetProperties reads the same indexes.
            ArrayList properties = new ArrayList(5);
            properties.Add(this.FirstItem.Id);
            properties.Add(this.FirstItem.GetType().ToString());

            properties.Add(this._sourceSite.Id);
            properties.Add(this._sourceSite.GetType().ToString());

            properties.Add(this._committedWebParts);
            return properties;
        }

        public override void SetProperties(ArrayList properties, Talnelio.DE2.DataAccess.IItemContainer db)
        {
            int id = int.Parse(properties[0].ToString());
            Type t = GetType().Assembly.GetType(properties[1].ToString());
            // The cast to SPS2003Site throws InvalidCastException when the stored item is another
            // type; a null result passes through unchanged.
            SPS2003Site site = (SPS2003Site)db.GetInfoItemByDbId(id, t);

            this._infoItem = site;
            this._commitInfoItem = site;

            id = int.Parse(properties[2].ToString());
            t = GetType().Assembly.GetType(properties[3].ToString());

            _sourceSite = (SPS2003Site)db.GetInfoItemByDbId(id, t);
            // A four-entry list, lacking the web-parts string, is accepted and leaves the string
            // empty.
            if (properties.Count > 4)
            {
                _committedWebParts = properties[4].ToString();
            }
            else
            {
                _committedWebParts = string.Empty;
            }
        }

        public override Talnelio.DE2.BusinessLogic.CommitCommandType CommandType
        {
            get { return CommitCommandType.AddWelcomePageWebParts; }
        }

        public override System.Collections.ArrayList GetParameters()
        {
            ArrayList parametres = new ArrayList();

            if (_infoItem != null)
            {
                parametres.Add(((object)FirstItem.InfoStore).GetType().ToString());
                parametres.Add(FirstItem.InfoStore.Location.ToString());
                parametres.Add(_infoItem.Url);
            }

            return parametres;
        }

        protected override bool ConcreteExecute()
        {
            SPS2003Site spSite = FirstItem as SPS2003Site;
            if (spSite != null)
            {
                // The source is cast to SPS2003Site here, so a source of any other type throws
                // instead of being skipped like the target.
                TzSPWebPartCollection webParts = ((SPS2003Site)_sourceSite).WelcomePageWebParts;
                if (webParts != null && webParts.Count > 0)
                {
                    foreach (TzSPWebPart webPart in webParts)
                    {
                        // Each web part is cloned so the target site gets its own copies rather
                        // than sharing the source's objects.
                        spSite.AddWelcomePageWebPart((TzSPWebPart)webPart.Clone());
                    }
                }

                // The URL is copied even when the source has no web parts, so an empty source
                // still changes the target's welcome page.
                spSite.WelcomePageUrl = ((SPS2003Site)_sourceSite).WelcomePageUrl;
                return true;
            }
            // False signals that the target was not an SPS2003Site and nothing was copied.
            return false;
        }

        public InfoItem SourceSite
        {
            get { return _sourceSite; }
        }

        public string CommittedWebParts
        {
            get { return _committedWebParts; }

            set
            {
                // Comparison ignores case, so changing "Part" to "part" neither stores the new
                // value nor notifies the store.
                if (string.Compare(value, _committedWebParts, true) == 0)
                    return;

                _committedWebParts = value;
                // The store is told about the change only after the new value is stored.
                this.FirstItem.InfoStore.ModifyCommandExecuted(this);
            }
        }
    }
}
