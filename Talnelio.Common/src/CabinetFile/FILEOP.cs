/*
 * Three file-operation answers held as uint values 0 to 2, the same width that PSP_FILE_CALLBACK
 * returns.
 */
namespace Talnelio.Common.CabinetFile
{
    public enum FILEOP : uint
    {
        FILEOP_ABORT = 0,
        FILEOP_DOIT = 1,
        FILEOP_SKIP = 2
    }
}
