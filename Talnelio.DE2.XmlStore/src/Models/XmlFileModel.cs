/*
 * Plain data holder for one stored file: its FolderID link, name, paths, version, hash, exclusion
 * flag, raw property bytes and an untyped extra payload.
 */
namespace Talnelio.DE2.XmlStore.Models
{
    public class XmlFileModel
    {
        public int FolderID { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string PhysicalPath { get; set; }
        public string Version { get; set; }
        public float HashCode { get; set; }
        public bool IsExcluded { get; set; }
        public int PropertySetID { get; set; }
        public object ExtraData { get; set; }
        public int ID { get; set; }
        public byte[] Properties { get; set; }
    }
}
