/*
 * Extracts every non-empty href from anchor tags in an HTML string, in document order, keeping
 * duplicates and relative links exactly as written.
 */
using HtmlAgilityPack;

namespace Calredex.Common.Helpers
{
    public static class HtmlParseHelper
    {
        /// <summary>
        /// Get all links from a given html string
        /// </summary>
        public static List<string> GetLinks(string html)
        {
            try
            {
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(html);
                HtmlNodeCollection nodes = doc.DocumentNode.SelectNodes("//a[@href]");
                // SelectNodes returns null rather than an empty collection when nothing matches.
                if (nodes == null)
                {
                    return [];
                }

                List<string> links = new List<string>();
                foreach (HtmlNode node in nodes)
                {
                    try
                    {
                        var href = node.Attributes["href"].Value;
                        if (string.IsNullOrEmpty(href))
                        {
                            continue;
                        }

                        // A failure inside the loop skips only that one anchor.
                        links.Add(href);
                    }
                    catch (Exception)
                    {
                    }
                }

                return links;
            }
            catch (Exception)
            {
                // Any other failure yields an empty list, so callers never see an exception from
                // this method.
                return new List<string>();
            }
        }
    }
}
