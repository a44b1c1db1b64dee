/*
 * Plain data holder for one folder: its ID, root and parent folder IDs, name, path and raw
 * property bytes.
 */
namespace Talnelio.DE2.XmlStore.Models
{
    public class XmlFolderModel
    {
        public int RootID { get; set; }
        public int ParentFolderID { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public int ChildrenPropertySet { get; set; }
        public object ExtraData { get; set; }
        public int ID { get; set; }
        public byte[] Properties { get; set; }
    }
}
