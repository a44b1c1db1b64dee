/*
 * Lets an exporter list its templates and download one to a named file.
 */
using System.Collections.Generic;

namespace Talnelio.Common.EcmExporter
{
    public interface ITemplatesProvider
    {
        IEnumerable<Template> GetTemplates();
        bool DownloadItem(Template template, string destinationPath, string filename);
    }
}
