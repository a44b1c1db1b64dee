/*
 * Treats a lite export as one that does not extract files, so both accessors invert the global
 * Options.Advanced.ExtractFiles.
 */
namespace Talnelio.Common.EcmExporter
{
    public class ExporterOptionsHelper
    {
        public static bool IsliteExport
        {
            get
            {
                return !Options.Advanced.ExtractFiles;
            }
            set
            {
                Options.Advanced.ExtractFiles = !value;
            }
        }
    }
}
