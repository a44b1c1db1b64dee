/*
 * Holds one version handling choice: a display name, the ItemVersionsDeployment value it selects
 * and an optional related Windows Forms control. ToString returns Name, so the object shows as its
 * name wherever it is turned into text.
 */
namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Selection of version handling options
    /// </summary>
    public class DeployVersionOptions
    {
        public DeployVersionOptions()
        {

        }
        public string Name
        {
            get;
            set;
        }
        public DeployItemsOptions.ItemVersionsDeployment VersionDeploymentType
        {
            get;
            set;
        }
        public System.Windows.Forms.Control RelatedControl
        {
            get;
            set;
        }
        public override string ToString()
        {
            return Name;
        }
    }
}
