namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    /// <summary>
    /// Header row of a layout table.
    /// </summary>
    public class Header
    {
        public bool HasHeader { get; set; }
        public string Width { get; set; }
    }

    /// <summary>
    /// One column of a layout table: the layout's name for it and its width.
    /// </summary>
    public class Column
    {
        public string Name { get; set; }
        public string Width { get; set; }
    }

    /// <summary>
    /// Footer row of a layout table.
    /// </summary>
    public class Footer
    {
        public bool HasFooter { get; set; }
        public string Width { get; set; }
    }
}
