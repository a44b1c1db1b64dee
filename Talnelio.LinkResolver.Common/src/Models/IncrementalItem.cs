/*
 * Holds string fields that locate a list item by web, list and item IDs, with a unique property,
 * its value and creation date.
 */
namespace Talnelio.LinkResolver.Common.Models
{   
    public class IncrementalItem
    {
        public string ListID { get; set; }
        public string WebUrl { get; set; }
        public string ListUrl { get; set; }
        public string ItemID { get; set; }
        public string UniqueProp { get; set; }
        public string UniquePropVal { get; set; }
        public string CreatedDate { get; set; }
        
    }
}
