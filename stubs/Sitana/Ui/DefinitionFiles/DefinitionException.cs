// Stand-in for the Sitana framework's definition attribute parser, headless. Attribute syntax:
//   literal            Text="Log in"   Width="40" (units) "40px" "50%" "Auto"   TextColor="#ff8800"
//   ":Key"             a dictionary text (strings) or a ColorsManager colour (colours)
//   "{Member}"         a field/property of the controller ("{A.B}" follows members; SharedValue
//                      steps are unwrapped); "{@Member}" of the binding object, "{@}" the binding
//                      itself; "{!Member}" negates a bool
//   "{Method(args)}"   a controller method ("{@Method(...)}" on the binding). Arguments: 'text',
//                      numbers, true/false, null, $sender (the view), $binding, or $name (a value
//                      the view passes, e.g. $text of an edit box). "{Method()}" on a method
//                      that has parameters fills them by name and type from those values.
using System;

namespace Sitana.Framework.Ui.DefinitionFiles
{
    public class DefinitionException : Exception
    {
        public DefinitionException(string message) : base(message) { }
    }
}
