/*
 * Property containers for a reply that holds a list of entries, each carrying only an id string.
 */
using System.Collections.Generic;

namespace Talnelio.O365.Utils
{
    public class OrganizationResponseModel
    {
        public class Value
        {
            public string id { get; set; }
        }

        public class OrganizationResponse
        {
            public List<Value> value { get; set; }
        }
    }
}
