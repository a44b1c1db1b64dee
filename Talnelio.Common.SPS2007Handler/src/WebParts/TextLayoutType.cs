/*
 * Names eight text layouts of one to three columns, some adding a sidebar, header or footer.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts
{
    public enum TextLayoutType
    {
        OneColumn,
        OneColumnWithSideBar,
        TwoColumn,
        TwoColumnWithHeader,
        TwoColumnWithHeaderNFooter,
        ThreeColumn,
        ThreeColumnWithHeader,
        ThreeColumnWithHeaderNFooter
    }
}
