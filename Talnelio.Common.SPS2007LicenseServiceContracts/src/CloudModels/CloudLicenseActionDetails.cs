/*
 * Plain property bag for one license action: the license id, the action name, its size, and the
 * source and target stores.
 */
namespace Talnelio.Common.SPS2007LicenseService.CloudModels
{
    public class CloudLicenseActionDetails
    {
        public string license_id { get; set; }
        public string action { get; set; }
        public long action_size { get; set; }
        public string source_store { get; set; }
        public string target_store { get; set; }
    }
}
