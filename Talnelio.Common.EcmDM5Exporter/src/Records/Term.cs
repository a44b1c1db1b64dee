/*
 * Plain data record of four public string fields and one int field.
 */
namespace Talnelio.Common.EcmDM5Exporter.Records
{
    public class Term
    {
        public string SYSTEM_ID;
        public string PD_TERM;
        public string PD_TERM_CODE;
        public string PD_SCOPE_NOTES;
        public int DOCNUMBER;
    }
}
