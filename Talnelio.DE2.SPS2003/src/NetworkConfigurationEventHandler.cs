/*
 * Handler signature taking a sender and NetworkConfigurationEventArgs.
 */
namespace Talnelio.DE2.SPS2003
{
    public delegate void NetworkConfigurationEventHandler(object sender, NetworkConfigurationEventArgs e);
}
