/*
 * Plain fields for automatic pausing: pause and resume times as strings, plus an on/off flag.
 */
namespace Talnelio.Common.EcmExporter
{
    public class OptionAutoPauseResume
    {
        public string OptionPauseTime;
        public string OptionResumeTime;
        public bool OptionUseAutoPauseAndResume;
    }
}
