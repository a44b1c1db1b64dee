/*
 * Two-valued choice with Content as 0 and Link as 1, so default(IncludeMacroContentType) is
 * Content.
 */
namespace Talnelio.Common.EcmConfluenceExporter
{
    public enum IncludeMacroContentType
    {
        Content = 0,
        Link = 1
    }
}
