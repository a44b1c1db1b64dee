/*
 * Holds a language as a numeric locale identifier and a display name. The parameterless
 * constructor defaults to 1033 with the name "English".
 */
#region


#endregion

namespace Talnelio.Common.SPS2003Handler
{
    public class SPLanguage
    {
        #region members

        /// <summary>
        /// lanuage Id
        /// </summary>
        public int LCID;

        /// <summary>
        /// language name
        /// </summary>
        public string Name;
        #endregion

        #region constructors

        public SPLanguage()
        {
            this.LCID = 1033;
            this.Name = "English";
        }

        /// <summary>
        /// The unchecked cast wraps any value above int.MaxValue to a negative LCID.
        /// </summary>
        public SPLanguage(uint lcid, string name)
        {
            this.LCID = (int)lcid;
            this.Name = name;
        }

        public SPLanguage(int lcid, string name)
        {
            this.LCID = lcid;
            this.Name = name;
        }


        #endregion
    }
}
