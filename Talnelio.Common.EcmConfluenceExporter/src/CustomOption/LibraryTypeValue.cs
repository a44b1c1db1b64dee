namespace Talnelio.Common.EcmConfluenceExporter
{
    /// <summary>
    /// An entry of the custom options' library list: the name shown and the library type.
    /// </summary>
    public class LibraryTypeValue
    {
        public string LibraryName { get; set; }
        public LibraryType Type { get; set; }

        public override string ToString()
        {
            return LibraryName;
        }
    }

    /// <summary>
    /// An entry of the custom options' include-macro list: the name shown and the content type.
    /// </summary>
    public class IncludeMacroTypeValue
    {
        public string Name { get; set; }
        public IncludeMacroContentType Type { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
