/*
 * Empty marker type that pads toolbar sections; ToolbarItem extends it.
 */
namespace Welralin.CommonUi.DataObjects
{
    public class ToolbarItemEmpty
    {
    }
}
