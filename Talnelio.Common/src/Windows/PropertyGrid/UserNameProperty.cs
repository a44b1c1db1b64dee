/*
 * Marker type edited in the grid with UserEditor and converted with SemiColonSeparatorConverter.
 */
namespace Talnelio.Common.Windows.PropertyGrid
{
    using System.ComponentModel;
    using System.Drawing.Design;

    [Editor(typeof(UserEditor), typeof(UITypeEditor))]
    [TypeConverter(typeof (SemiColonSeparatorConverter))]
    public class UserNameProperty
    {
    }
}
