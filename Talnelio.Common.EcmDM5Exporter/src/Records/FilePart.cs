/*
 * Plain data record with public fields only and no behavior; the five PD_PTTO fields are nullable
 * ints, so a missing value stays null instead of becoming zero, unlike the two plain int fields.
 */
namespace Talnelio.Common.EcmDM5Exporter.Records
{
    public class FilePart
    {
        public string SYSTEM_ID;
        public int PD_PROFILE;
        public string PD_TERM;
        public string PD_FILE_NO;
        public string PD_PART_NAME;
        public int DOCNUMBER;
        public string PD_ACTIVE_STATUS;
        public string PD_STORAGE_NOTES;
        public string PD_EVENT_DESC;
        public string PD_GENERIC_EVENT;
        public string PD_POPEN_DATE;
        public string PD_FCREATE_DATE;
        public int? PD_PTTOSEC_LINK;
        public int? PD_PTTOSCHED_LINK;
        public int? PD_PTTO_AUTHORITY;
        public int? PD_PTTO_ACTION;
        public int? PD_PTTOROLLOVER;
        public bool PD_VITAL;
    }
}
