/*
 * Extracts image addresses from question HTML and reduces the HTML to plain, entity-decoded text.
 */
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace testShell.Coment
{
    public static class HtmlText
    {
        /// <summary>
        /// 取出富文本中每个 img 的 src，按出现顺序
        /// </summary>
        public static string[] GetHtmlImageUrlList(string html)
        {
            // Group 1 stops at a quote, space or '>', so <img src='/a.png'> yields /a.png.
            return Regex.Matches(html, @"<img\b[^>]*?\bsrc\s*=\s*[""']?([^""'\s>]+)", RegexOptions.IgnoreCase)
                .Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        /// <summary>
        /// 富文本转为 Span 显示的纯文本，去掉 img 及其他标签
        /// </summary>
        public static string Tohtml(string html)
        {
            // Line breaks are kept as newlines before every other tag is stripped.
            string text = Regex.Replace(html, @"<br\s*/?>|</p>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", "");
            return WebUtility.HtmlDecode(text).Trim();
        }
    }
}
