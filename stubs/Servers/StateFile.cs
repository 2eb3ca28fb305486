// Stand-in servers: what a server keeps of its users' doings across a restart, a JSON file in the
// folder it is given (a folder of the host's storage; none: nothing is kept).
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public static class StateFile
    {
        // The state written last, or null.
        public static JObject Read(string folder, string name)
        {
            return folder != null && File.Exists(Path.Combine(folder, name)) ? JObject.Parse(File.ReadAllText(Path.Combine(folder, name))) : null;
        }

        public static void Write(string folder, string name, object state)
        {
            if (folder != null)
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, name), JsonConvert.SerializeObject(state, Formatting.Indented));
            }
        }
    }
}
