namespace Talnelio.Common.EcmExporter.Interfaces
{
    //Added for filtered reports
    public interface IFilterAnalyze
    {
        // To get Analysis report
        void GetAnalysisReportWithFilter(Folder folder, AnalysisReport analysisReport, PropertyValuePair[] filters, bool userOrCondition);
    }
}
