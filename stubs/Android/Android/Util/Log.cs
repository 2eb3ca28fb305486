// Stand-in for the Android API: android.util.Log (the device log goes to a writer, standard error by default).
using System;
using System.IO;

namespace Android.Util
{
    public static class Log
    {
        public static TextWriter Output { get; set; } = Console.Error;

        public static int Info(string tag, string msg) => Write("I", tag, msg);

        public static int Error(string tag, string msg) => Write("E", tag, msg);

        private static int Write(string level, string tag, string msg)
        {
            string line = level + "/" + tag + ": " + msg;
            lock (Output)
                Output.WriteLine(line);
            return line.Length;
        }
    }
}
