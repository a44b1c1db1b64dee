/*
 * Handler signature taking a sender and SPS2007ContentTypeEventArgs.
 */
namespace Talnelio.DE2.SPS2003.MetaData
{
    public delegate void SPS2007ContentTypeEventHandler(object sender, SPS2007ContentTypeEventArgs e);
}
