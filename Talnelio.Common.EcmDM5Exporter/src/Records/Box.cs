/*
 * Plain data record of three public string fields with no behavior.
 */
namespace Talnelio.Common.EcmDM5Exporter.Records
{
    public class Box
    {
        public string SYSTEM_ID;
        public string PD_TERM;
        public string PD_FILE_NO;
    }
}
