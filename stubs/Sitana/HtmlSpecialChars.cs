// Stand-in for the Sitana framework's Sitana.Framework.Text.HtmlSpecialChars and the
// Sitana.Framework.Sys.SitanaCultureInfo type that a project alias names.
using System.Net;

namespace Sitana.Framework.Text
{
    public static class HtmlSpecialChars
    {
        /// <summary>Replaces HTML character references (&amp;amp;, &amp;#39;, ...) by the characters.</summary>
        public static string Convert(string text) => WebUtility.HtmlDecode(text);
    }
}
