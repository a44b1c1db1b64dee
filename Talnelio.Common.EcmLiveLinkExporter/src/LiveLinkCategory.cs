/*
 * Holds a LiveLink category's id, trimmed name and version, and lazily builds an LLValue
 * association from them when none was supplied. LiveLinkAttribute compares this Version with
 * cached attributes to decide whether their choices need refreshing.
 */
using System;
using com.opentext.api;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    internal class LiveLinkCategory
    {
        public int Id;
        public string Name;
        private LLValue _llCatID;
        public int Version;

        public LiveLinkCategory(int id, string name, int version, LLValue llCatId)
        {
            Id = id;
            // A null name throws here because of Trim.
            Name = name.Trim();
            Version = version;
            _llCatID = llCatId;
        }

        public LLValue LLCatID
        {
            get
            {
                // The association is built once on first read with TYPE 0, and the setter can
                // replace it.
                if(_llCatID == null)
                {
                    _llCatID = new LLValue().setAssoc();
                    _llCatID.add(LLAttrProperties.ID, Id);
                    _llCatID.add(LLAttrProperties.DISPLAY_NAME, Name);
                    _llCatID.add(LLAttrProperties.TYPE, 0);
                    _llCatID.add(LLAttrProperties.VERSION, Version);
                }

                return _llCatID;
            }

            set { _llCatID = value; }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
