/*
 * Four selection kinds, All, Folder, Document and Problematic, valued 0 through 3.
 */
namespace Talnelio.DE2.SPS2003
{
    public enum SelectionType
    {
        All,
        Folder,
        Document,
        Problematic
    }
}
