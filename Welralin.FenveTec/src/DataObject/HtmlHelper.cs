/*
 * Turns HTML fragments into plain or Markdown-like text with fixed, case-sensitive string
 * replacements followed by regular expressions. FromHtml maps line-break, paragraph, list and div
 * tags to newlines, drops bold and italic tags, and collapses repeated newlines and spaces. It
 * then doubles each newline and rewrites img and a tags as Markdown image and link syntax before
 * stripping all other tags. RemoveHtml instead deletes entities, newlines and every tag, then
 * passes the result through HtmlSpecialChars.Convert.
 */
using Sitana.Framework.Text;
using System.Text;
using System.Text.RegularExpressions;

namespace Welralin.FenveTec.DataObject
{

    public static class HtmlHelper
    {
        public static string FromHtml(string html)
        {
            if (string.IsNullOrWhiteSpace(html))
            {
                return string.Empty;
            }

            StringBuilder output = new StringBuilder(html);
            // Source newlines become spaces first, so only tags decide where line breaks fall in
            // the output.
            output.Replace('\n', ' ');
            output.Replace("<br>", "\n");
            output.Replace("<br/>", "\n");
            output.Replace("<BR/>", "\n");
            output.Replace("<BR>", "\n");
            output.Replace("<p>", "\n");
            output.Replace("&gt;", ">");
            output.Replace("&lt;", "<");
            output.Replace("&nbsp;", " ");

            // Moving the space outside the tag keeps words apart once the tag is removed: "a<b>
            // x</b>" becomes "a <b>x</b>" and then "a x".
            output.Replace("<b> ", " <b>");
            output.Replace(" </b>", "</b> ");
            output.Replace("<i> ", " <i>");
            output.Replace(" </i>", "</i> ");
            output.Replace("</b>", "");
            output.Replace("<b>", "");
            output.Replace("</i>", "");
            output.Replace("<i>", "");
            output.Replace("</div>", "\n");
            output.Replace("<li>", "\n- ");
            output.Replace("</ul>", "\n");


            // Each pass halves a run of newlines, so three passes reduce up to eight in a row to
            // one; a run of nine ends as two.
            output.Replace("\n\n", "\n");
            output.Replace("\n\n", "\n");
            output.Replace("\n\n", "\n");
            output.Replace("  ", " ");
            output.Replace("  ", " ");
            output.Replace("\n ", "\n");
            // Every remaining single newline is doubled, so paragraphs end up separated by a blank
            // line.
            output.Replace("\n", "\n\n");
            var p1 = Regex.Replace(output.ToString(), "<img.* src=\"([^\"]+?)\".*>", "![]($1)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            var p2 = Regex.Replace(p1, "<a href=\"([^\"]*)\">(.*)<\\/a>", "[$2]($1)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            var p3 = Regex.Replace(p2, "<[^>]*>", "", RegexOptions.Multiline | RegexOptions.Compiled);
            return p3.Trim('\n').Trim();
        }

        public static string RemoveHtml(string html)
        {
            if (string.IsNullOrWhiteSpace(html))
            {
                return string.Empty;
            }
            StringBuilder output = new StringBuilder(html);
            output.Replace("&gt;", "");
            output.Replace("&lt;", "");
            output.Replace("&nbsp;", "");
            output.Replace("\n\n", "");
            output.Replace("\n\n", "");
            output.Replace("\n\n", "");
            output.Replace("\n", "");
            return HtmlSpecialChars.Convert(Regex.Replace(output.ToString(), "<[^>]*>", "", RegexOptions.Multiline |
                                    RegexOptions.Compiled).Trim());
        }
    }
}
