/*
 * Holds a list of web parts, sorts them by zone, and finds one by zone, zone index and unique id,
 * throwing when none matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Talnelio.Common.SPS2003Handler
{
  public class TzSPWebPartCollection : List<TzSPWebPart>
  {
    public TzSPWebPartCollection()
    {
    }

    public TzSPWebPartCollection(int capacity)
      : base(capacity)
    {
    }

    /// <summary>
    /// Sorts in place and returns this same instance. It orders by ZoneId as strings, then by
    /// numeric ZoneIndex, so "2" comes before "10". An index that does not parse leaves a tie,
    /// which List.Sort may reorder.
    /// </summary>
    public IList<TzSPWebPart> Sort()
    {
      IList<TzSPWebPart> result = this;
      base.Sort(delegate(TzSPWebPart o, TzSPWebPart x)
      {
                int res = o.ZoneId.CompareTo(x.ZoneId);
                if (res == 0)
                {
                    int zi;
                    if (int.TryParse(o.ZoneIndex, out zi) && int.TryParse(x.ZoneIndex, out int xi))
                    {
                        return zi.CompareTo(xi);
                    }
                }

        return res;
      });
      return result;
    }

    /// <summary>
    /// ZoneId and UniqueId match ignoring case and ZoneIndex matches exactly. webPartId appears
    /// only in the error message, and the first of any duplicates wins.
    /// </summary>
    public TzSPWebPart GetWebPart(string zoneIndex, string zoneId, string webPartId, string storageKey)
    {
      TzSPWebPart webpart = base.Find(delegate(TzSPWebPart o)
      {
        return (
            string.Compare(zoneId, o.ZoneId, true) == 0 &&
            (zoneIndex == o.ZoneIndex) &&
            string.Compare(storageKey, o.UniqueId, true) == 0);
      });
      if (webpart == null)
      {
          throw new Exception(string.Format(d.nr(37211),webPartId, zoneId, zoneIndex));
      }
      return webpart;
    }
  }
}
