/*
 * Orders commands by one rule: among commands that create SPS2003 files, those whose file is not a
 * page sort before those whose file is a page. Every other pairing compares equal.
 */
using System.Collections.Generic;

using Talnelio.Common.Commands;

using Talnelio.DE2.BusinessLogic;
using System.Web;


namespace Talnelio.DE2.SPS2003
{
    public class UploadCommandSorter : IComparer<Command>
    {
        #region IComparer<Command> Members

        /// <summary>
        /// Returns 1 when only x's file is a page and -1 when only y's is, so an ascending sort
        /// puts non-page files first. For example, x as a page and y as a plain file gives 1.
        /// </summary>
        public int Compare(Command x, Command y)
        {
            CreateSPS2003FileCommand sps2003X = x as CreateSPS2003FileCommand;
            if (sps2003X != null)
            {
                CreateSPS2003FileCommand sps2003Y = y as CreateSPS2003FileCommand;
                if (sps2003Y != null)
                {
                    SPS2003File sps2003FileX = sps2003X.CommitInfoItem as SPS2003File;
                    if (sps2003FileX != null)
                    {
                        SPS2003File sps2003FileY = sps2003Y.CommitInfoItem as SPS2003File;
                        if (sps2003FileY != null)
                        {
                            if (!sps2003FileX.IsPage && !sps2003FileY.IsPage)
                            {
                                // Two non-page files rank equal. Two pages fall through to the
                                // final 0.
                                return 0;
                            }
                            else if (sps2003FileX.IsPage && !sps2003FileY.IsPage)
                            {
                                return 1;
                            }
                            else if (!sps2003FileX.IsPage && sps2003FileY.IsPage)
                            {
                                return -1;
                            }
                        }
                    }
                }
            }
            // Reached for other command types or commit items that are not SPS2003File.
            return 0;
        }

        #endregion
    }
}
