/*
 * Kind of file-system object: file 0, folder 1, other -1.
 */
namespace Talnelio.Common.SPS2003Handler
{
    public enum FSObjType
    {
        File = 0,
        Folder = 1,
        Other = -1
    }
}
