/*
 * One test that decides whether a LiveLink record gets exported.
 */
namespace Talnelio.Common.EcmLiveLinkExporter.Filtering
{
    internal interface IFilteringUtil
    {
        bool ShouldExportItem(com.opentext.api.LLValue element);
    }
}
