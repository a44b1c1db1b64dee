/*
 * Defines the text tokens for macros of the form {#SCOPE:propertyName}: a scope prefix (ITEM,
 * PARENT, LIST, SITE or ROOTSITE) is followed by a property name and closed by MACRO_END. The
 * composed constants give ready-made tokens, e.g. ITEM_URL is "{#ITEM:URL}".
 */
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.Common.SPHandlerBase;

namespace Talnelio.DE2.SPS2003
{
    public class Macros
   {
        #region Constants
        public const string MACRO_START = "{#";
        public const string MACRO_END = "}";
        public const string MACRO_ITEM = "{#ITEM:";               //{#ITEM:propertyName}
        public const string MACRO_PARENT = "{#PARENT:";           //{#PARENT:propertyName}
        public const string MACRO_LIST = "{#LIST:";       //{#LIST:propertyName}
        public const string MACRO_SITE = "{#SITE:";       //{#SITE:propertyName}
        public const string MACRO_ROOTSITE = "{#ROOTSITE:";       //{#ROOTSITE:propertyName}

        /// <summary>
        /// These concatenations of const strings are folded at compile time, so the results are
        /// constants too and can be used in switch cases.
        /// </summary>
        public const string ITEM_URL = MACRO_ITEM + "URL" + MACRO_END;
        public const string ITEM_ID = MACRO_ITEM + "ID" + MACRO_END;

        public const string LIST_URL = MACRO_LIST + "URL" + MACRO_END;

        public const string SITE_URL = MACRO_SITE + "URL" + MACRO_END;

        public const string ROOTSITE_URL = MACRO_ROOTSITE + "URL" + MACRO_END;
        #endregion
    }
}
