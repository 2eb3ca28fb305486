// Stand-in for the Sitana framework's Sitana.Framework.Text.HtmlSpecialChars and the
// Sitana.Framework.Sys.SitanaCultureInfo type that a project alias names.
using System.Net;

namespace Sitana.Framework.Sys
{
    /// <summary>Only named by an unused alias in the project.</summary>
    public class SitanaCultureInfo
    {
    }
}
