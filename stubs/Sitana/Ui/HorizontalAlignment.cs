// Stand-in for the Sitana framework's layout value types (Length, Margin, Scale, alignments,
// GlobalVariables), headless. A length is units (scaled by UiUnit.Unit) + a fraction of the
// parent size + pixels; "Auto" marks a size taken from the content.
namespace Sitana.Framework.Ui
{
    public enum HorizontalAlignment { Left, Center, Right, Stretch, RelativeRevert }
}
