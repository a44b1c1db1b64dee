/*
 * Four string inputs that give the target site, the list title, the description and the template
 * for a new list.
 */
namespace Talnelio.O365.SandboxedContracts
{
    public class SBCreateListRequest
    {
        public string SiteUrl { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string TemplateName { get; set; }
    }
}
