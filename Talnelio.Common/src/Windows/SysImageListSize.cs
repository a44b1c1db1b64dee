/*
 * Icon sizes for a system image list, with explicit values 0 to 2.
 */
namespace Talnelio.Common.Windows
{
    public enum SysImageListSize
    {
        LargeIcons = 0x0,
        SmallIcons = 0x1,
        ExtraLargeIcons = 0x2,
    }
}
