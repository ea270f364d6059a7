/*
 * Crawls over HTTP. An XML response is taken as a sitemap whose <loc> entries are each crawled
 * recursively; any other response is taken as an HTML page, which is parsed and written to the
 * search index. Every indexed page adds one CrawlResult, so a sitemap crawl returns one result per
 * page reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using HtmlAgilityPack;
using ALDAVAN.Search.Models;

namespace ALDAVAN.Search.Service
{
    /// <summary>
    /// Reads a sitemap (and each page it lists) or a single page over HTTP, and indexes each page
    /// from its HTML: title, meta keywords and description, culture from the html lang.
    /// </summary>
    public class Crawler : ICrawler
    {
        private readonly HttpClient _httpClient;
        private readonly ISearchService _searchService;
        public Crawler(HttpClient httpClient, ISearchService searchService)
        {
            _httpClient = httpClient;
            _searchService = searchService;
        }

        public async Task<IEnumerable<CrawlResult>> CrawlPageAsync(string host, string url)
        {
            var results = new List<CrawlResult>();
            // A relative url is resolved against host; an absolute one, as sitemap <loc> values
            // usually are, replaces it.
            var uri = new Uri(new Uri(host), url);
            var response = await _httpClient.GetAsync(uri);
            if (!response.IsSuccessStatusCode)
            {
                // A failing status returns an empty list rather than throwing.
                return results;
            }
            var content = await response.Content.ReadAsStringAsync();
            // Any media type ending in xml, such as application/xml or text/xml, takes the sitemap
            // path; a missing Content-Type header takes the HTML path.
            if (response.Content.Headers.ContentType?.MediaType?.EndsWith("xml") ?? false)
            {
                // A sitemap (or sitemap index): every <loc> is crawled in turn; a page that fails
                // is skipped.
                foreach (var loc in XDocument.Parse(content).Descendants().Where(m => m.Name.LocalName == "loc"))
                {
                    try
                    {
                        results.AddRange(await CrawlPageAsync(host, loc.Value.Trim()));
                    }
                    catch (Exception)
                    {
                    }
                }
                return results;
            }
            var html = new HtmlDocument();
            html.LoadHtml(content);
            // Host is the bare host name without scheme or port, and together with PathAndQuery it
            // forms the page's index key. Without a Last-Modified header the crawl time is used
            // for Lastmod.
            var webPage = new WebPage
            {
                Host = uri.Host,
                PathAndQuery = uri.PathAndQuery,
                Culture = html.DocumentNode.SelectSingleNode("//html")?.GetAttributeValue("lang", null),
                Title = HtmlEntity.DeEntitize(html.DocumentNode.SelectSingleNode("//title")?.InnerText ?? string.Empty).Trim(),
                KeyWords = GetMeta(html, "keywords"),
                MetaDescription = GetMeta(html, "description"),
                Lastmod = response.Content.Headers.LastModified?.LocalDateTime ?? DateTime.Now
            };
            _searchService.Index(webPage);
            results.Add(new CrawlResult { Title = webPage.Title, Description = uri.ToString(), CreateDate = DateTime.Now });
            return results;
        }

        private static string GetMeta(HtmlDocument html, string name)
        {
            // Matches the name attribute exactly and takes the first such meta; entities in its
            // content are decoded.
            var content = html.DocumentNode.SelectSingleNode("//meta[@name='" + name + "']")?.GetAttributeValue("content", null);
            return content == null ? null : HtmlEntity.DeEntitize(content);
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }
}
