/*
 * Picks one document by web, list, number and address, and carries property values in three
 * dictionaries: general values, date-time values held as longs, and user-type values, plus an
 * all-day flag.
 */
using System;
using System.Collections.Generic;

namespace Talnelio.O365.SandboxedContracts
{
    public class SBUpdatePropsRequest
    {
        public Guid WebID { get; set; }
        public Guid ListID { get; set; }
        public int DocID { get; set; }
        public string DocUrl { get; set; }
        public string UpdateType { get; set; }
        public Dictionary<string, object> ItemProperties { get; set; }
        public Dictionary<string, long> DateTimeItemProperties { get; set; }
        public Dictionary<string, object> UserTypeProperties { get; set; }
        public bool AllDayEvent { get; set; }
    }
}
