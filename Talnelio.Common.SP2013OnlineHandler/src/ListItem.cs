namespace Talnelio.Common.SP2013OnlineHandler
{
    ///<summary>
    /// This class describes a list item in the sps's content
    ///</summary>
    public class ListItem: Item
    {
        /// <summary>
        /// Constructor that initializes the object's fields
        /// </summary>
        /// <param name="name">ListItem's Name</param>
        /// <param name="url">ListItem's url</param>
        /// <param name="id">ListItem's ID</param>
        /// <param name="properties">The ListItem's properties</param>
        /// <param name="list">List object to containg the list item</param>
        public ListItem(string name, string url, string id, MSOList list, PropertyCollection properties)
            : base(name, url, id,  list, properties, null)
        { }
    }
}
