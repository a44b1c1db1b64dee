using System;

namespace Talnelio.Common.SPS2003Handler
{
   public class SiteEventArgs : EventArgs {
      #region Local fields: discard

      public readonly Site Site;

      #endregion

      #region Constructors: discard

      /// <summary>
      /// Rejects a null site, so handlers of SiteRead always receive a Site.
      /// </summary>
      public SiteEventArgs(Site site) {
         if (site == null)
            throw new NullReferenceException("site");
         Site = site;
      }

      #endregion
   }
}
