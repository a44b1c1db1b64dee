/*
 * Internal choice among CreateNew, ModifyExisting and ReplaceWithExisting, valued 0, 1 and 2.
 */
namespace Talnelio.DE2.SPS2003.Security
{
    internal enum TargetGroupType
    {
        CreateNew,
        ModifyExisting,
        ReplaceWithExisting
    }
}
