/*
 * Value type pairing a heading's name and id with an integer Type.
 */
namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public struct TocHeading
    {
        public string Name;
        public string Id;
        public int Type;

        public TocHeading(string name, string id, int type)
        {
            Name = name;
            Id = id;
            Type = type;
        }
    }
}
