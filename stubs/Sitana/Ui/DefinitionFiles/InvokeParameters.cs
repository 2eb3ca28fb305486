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
using System.Collections.Generic;
using System.Linq;

namespace Sitana.Framework.Ui.DefinitionFiles
{
    public class InvokeParameters
    {
        readonly List<InvokeParam> _params;

        public InvokeParameters(IEnumerable<InvokeParam> parameters) { _params = parameters?.Where(p => p != null).ToList() ?? new List<InvokeParam>(); }

        public object this[string name] => _params.LastOrDefault(p => p.Name == name)?.Value;

        public bool Has(string name) => _params.Any(p => p.Name == name);

        public T Get<T>(string name) => this[name] is T t ? t : default(T);

        internal IEnumerable<InvokeParam> All => _params;
    }
}
