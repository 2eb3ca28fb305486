/*
 * Logging entry points whose method bodies are empty, so each call returns without output.
 */
namespace ElteVex.Debugging
{
    public static class Logger
    {
        public static void InitializeLogger() { }
        public static void WriteLine(string message) { }
        public static void WriteLine(string message, string category) { }
    }
}
