/*
 * Drives the Search plug-in end to end through the shared host. Admin endpoints publish pages,
 * articles and products. The tests then read the Lucene index back through the suggestion
 * endpoint, the search page and the ISearchService taken from the host's container. Post,
 * PublishPage and Suggest wrap the HTTP round trips. All tests share one index, so each test
 * searches for its own animal word to keep other tests' records out of its hits. The crawl test
 * also relies on the fixture sending factory HttpClients to the in-memory server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ALDAVAN.Search.Models;
using ALDAVAN.Search.Service;
using ALDAVAN.Search.Service.Analyzers;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ALDAVAN.Tests
{
    [Collection("host")]
    public class SearchTests
    {
        private readonly HostFixture _host;
        public SearchTests(HostFixture host) => _host = host;

        /// <summary>
        /// Resolves from the host's root provider, not from a scope; here it is used for the
        /// analyzer manager and the search service.
        /// </summary>
        private T Service<T>() => _host.Services.GetRequiredService<T>();

        /// <summary>
        /// A null body sends an empty POST, as the publish and delete-by-id routes need.
        /// EnsureSuccessStatusCode throws on any non-2xx answer, so a failed admin step fails the
        /// test at once instead of at a later assertion.
        /// </summary>
        private static async Task<JsonElement> Post(HttpClient client, string url, object body = null)
        {
            var response = body == null ? await client.PostAsync(url, null) : await client.PostAsJsonAsync(url, body, JsonSerializerOptions.Default);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<JsonElement>();
        }

        /// <summary>
        /// Two requests are made: AddPage returns the page as JSON, and its "id" string is then
        /// sent to PublishPage. The default cultureId of 1 is the culture the tests index as en-US.
        /// </summary>
        private async Task<string> PublishPage(string url, string title, int cultureId = 1, string keywords = null, string description = null)
        {
            var admin = _host.Admin();
            var page = await Post(admin, "/HostAdmin/AddPage", new { Url = url, Title = title, MetaKeyWorlds = keywords, MetaDescription = description, CultureID = cultureId });
            var id = page.GetProperty("id").GetString();
            await Post(admin, "/HostAdmin/PublishPage/" + id);
            return id;
        }

        private async Task<string[]> Suggest(string q)
        {
            // Escaping matters for non-ASCII queries: "北京" is sent as percent-encoded UTF-8.
            var hits = await _host.Anonymous().GetFromJsonAsync<JsonElement[]>("/SiteSearch/GetSuggestions?q=" + Uri.EscapeDataString(q));
            // Only each hit's url is kept, in the order the endpoint returned the hits.
            return hits.Select(m => m.GetProperty("url").GetString()).ToArray();
        }

        [Fact]
        public async Task IndexFollowsPublishedPagesAndSavedArticlesAndProducts()
        {
            var admin = _host.Admin();
            var pageId = await PublishPage("/wombat", "Wombat care");
            Assert.Equal(new[] { "/wombat" }, await Suggest("wombat"));
            // A search still on a reader keeps it while a later request reopens the changed index.
            var held = Service<IAnalyzerManger>().Get("en-US").GetIndexReader();

            var article = await Post(admin, "/HostAdmin/SaveArticle", new { Title = "Wombat news", IsPublish = true, CultureID = 1, DetailPageUrl = "~/wombat-news" });
            var product = await Post(admin, "/HostAdmin/SaveProduct", new { Title = "Wombat toy", IsPublish = true, CultureID = 1, DetailPageUrl = "~/toys", Url = "wombat" });
            // The product URL is its DetailPageUrl "~/toys" plus its Url and ".html". The article
            // URL is its DetailPageUrl plus "/post-{id}.html". The hits are sorted so the index
            // order does not matter.
            Assert.Equal(new[] { "/toys/wombat.html", "/wombat", "/wombat-news/post-" + article.GetProperty("id") + ".html" }, (await Suggest("wombat")).OrderBy(m => m));
            // The reader held from before the article and product were saved still finds the page,
            // so reopening the index for later searches leaves an open reader usable.
            Assert.Equal(1, new Lucene.Net.Search.IndexSearcher(held).Search(new Lucene.Net.Search.TermQuery(new Lucene.Net.Index.Term("PathAndQuery", "/wombat")), 1).TotalHits);
            // Gives back the test's reference on the reader once the check is done.
            held.DecRef();

            await Post(admin, "/HostAdmin/DeleteArticle/" + article.GetProperty("id"));
            await Post(admin, "/HostAdmin/DeleteProduct/" + product.GetProperty("id"));
            await Post(admin, "/HostAdmin/DeletePage/" + pageId);
            // Deleting each item removes it from the index, so the same query now finds nothing.
            Assert.Empty(await Suggest("wombat"));
        }

        [Fact]
        public async Task SearchPageListsHitsOfTheHostInEachCulture()
        {
            await PublishPage("/numbat", "Numbat facts", description: "All about the numbat");
            var html = await _host.Anonymous().GetStringAsync("/SiteSearch/Search?q=Numbat%20facts");
            // The title link is absolute, built from the request host "localhost" and the page
            // path.
            Assert.Contains("<a href=\"http://localhost/numbat\">Numbat facts</a>", html);
            // Each query word is shown lower-cased in its own span, as "numbat" and "facts" show.
            Assert.Contains("<span>numbat</span>", html);
            Assert.Contains("<span>facts</span>", html);
            // The pager link carries the query and p=0 for the first page; the & is HTML-encoded
            // as &amp;.
            Assert.Contains("/SiteSearch/Search?q=Numbat%20facts&amp;p=0", html);

            var culture = await Post(_host.Admin(), "/HostAdmin/AddCulture", new { CultureCode = "zh-CN", UrlCode = "cn", Title = "Chinese" });
            // The page is published in the new culture's ID, so it is indexed in the zh-CN index,
            // not the en-US one.
            await PublishPage("/cn/beijing", "我爱北京天安门", culture.GetProperty("cultureID").GetInt32());
            Assert.Equal(new[] { "/cn/beijing" }, await Suggest("北京"));
            // Each culture gets its own folder, Index_Data/<culture code>, under the Search
            // plug-in's path.
            Assert.True(System.IO.Directory.Exists(System.IO.Path.Combine(PluginBase.GetPath<ALDAVAN.Search.SearchPlug>(), "Index_Data", "zh-CN")));

            // An empty query still renders the page with 200, but with no hit list items.
            var empty = await _host.Anonymous().GetAsync("/SiteSearch/Search?q=");
            Assert.Equal(HttpStatusCode.OK, empty.StatusCode);
            Assert.DoesNotContain("<li>", await empty.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task SuggestionsAreTitleAndUrlOfTheFirstTenHits()
        {
            var searchService = Service<ISearchService>();
            // The 12 pages are indexed straight through the service, so only the suggestion limit
            // can cut the answer to 10.
            for (var i = 0; i < 12; i++)
            {
                searchService.Index(new WebPage { Host = "localhost", PathAndQuery = "/bilby/" + i, Culture = "en-US", Title = "Bilby " + i, Lastmod = DateTime.Now });
            }
            var hits = await _host.Anonymous().GetFromJsonAsync<JsonElement[]>("/SiteSearch/GetSuggestions?q=bilby");
            Assert.Equal(10, hits.Length);
            // Substring(7) strips "/bilby/" (7 characters), e.g. "/bilby/3" gives "3", so each
            // title must be "Bilby 3" for that URL.
            Assert.All(hits, m => Assert.Equal("Bilby " + m.GetProperty("url").GetString().Substring(7), m.GetProperty("title").GetString()));
        }

        [Fact]
        public async Task OpenSearchPointsAtTheSearchPageOfTheOrigin()
        {
            var response = await _host.Anonymous().GetAsync("/SiteSearch/OpenSearch");
            Assert.Equal("application/xml", response.Content.Headers.ContentType.MediaType);
            var xml = System.Xml.Linq.XDocument.Parse(await response.Content.ReadAsStringAsync());
            Assert.Equal("OpenSearchDescription", xml.Root.Name.LocalName);
            var url = xml.Root.Elements().Single(m => m.Name.LocalName == "Url");
            Assert.Equal("http://localhost/SiteSearch/Search?q={searchTerms}", url.Attribute("template").Value);
        }

        [Fact]
        public async Task CrawlIndexesEachPageOfTheSitemapFromItsHtml()
        {
            // Both the crawl form and its POST answer 401 without the admin header.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _host.Anonymous().GetAsync("/SiteSearch/Index")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await _host.Anonymous().PostAsync("/SiteSearch/Index", null)).StatusCode);

            await PublishPage("/quokka", "Quokka smiles", keywords: "marsupial", description: "Happy quokkas");
            var searchService = Service<ISearchService>();
            // The published page is taken out of the index, so only the crawl can bring it back.
            searchService.Remove(new WebPage { Host = "localhost", PathAndQuery = "/quokka", Culture = "en-US" });
            Assert.Empty(await Suggest("quokka"));

            var admin = _host.Admin();
            var form = await admin.GetStringAsync("/SiteSearch/Index");
            // The anti-forgery token is scraped from the form's hidden input and posted back;
            // without it the POST would not be accepted.
            var token = Regex.Match(form, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            var queued = await admin.PostAsync("/SiteSearch/Index", new FormUrlEncodedContent(new Dictionary<string, string> { ["__RequestVerificationToken"] = token }));
            // The POST only queues the crawl, so its result has to be polled for.
            Assert.Contains("was queued", await queued.Content.ReadAsStringAsync());

            // Polls at most 300 times with 100 ms waits, about 30 seconds, and stops as soon as a
            // suggestion appears.
            for (var i = 0; i < 300 && (await Suggest("quokka")).Length == 0; i++)
            {
                await Task.Delay(100);
            }
            var page = Assert.Single(searchService.GetByUrlStartsWith("localhost", "/quokka"));
            // Title, keywords and description come from the page HTML the crawler fetched, and the
            // culture is en-US.
            Assert.Equal(("Quokka smiles", "marsupial", "Happy quokkas", "en-US"), (page.Title, page.KeyWords, page.MetaDescription, page.Culture));
        }

        [Fact]
        public async Task SearchWidgetShowsAFormAndItsKeywords()
        {
            var pageId = await PublishPage("/search-widget", "Search widget page");
            // The widget is added by type and assembly name into a zone of the new page; its
            // keyword list is what the page renders as links.
            await Post(_host.Admin(), "/HostAdmin/AddWidget", new
            {
                ViewModelTypeName = typeof(SearchWidget).FullName,
                ServiceTypeName = typeof(SearchWidgetService).FullName,
                AssemblyName = typeof(SearchWidget).Assembly.GetName().Name,
                PageId = pageId,
                ZoneId = "ZONE-1",
                PartialView = "Widget.Search",
                SearchKeywords = new[] { new { Title = "red shoes" }, new { Title = "hats" } }
            });
            var html = await _host.Anonymous().GetStringAsync("/search-widget");
            Assert.Contains("<form method=\"get\" action=\"/SiteSearch/Search\">", html);
            // The keyword text is URL-escaped in the link: "red shoes" becomes red%20shoes.
            Assert.Contains("<a href=\"/SiteSearch/Search?q=red%20shoes\">red shoes</a>", html);
            Assert.Contains("<a href=\"/SiteSearch/Search?q=hats\">hats</a>", html);
        }

        [Fact]
        public async Task DetailPagesOfArticlesAndProductsAreNotIndexedAndUnpublishedContentIsNot()
        {
            var admin = _host.Admin();
            await Post(admin, "/HostAdmin/SaveArticle", new { Title = "Draft platypus", IsPublish = false, CultureID = 1, DetailPageUrl = "~/platypus-news" });
            await Post(admin, "/HostAdmin/SaveProduct", new { Title = "Draft platypus toy", IsPublish = false, CultureID = 1, DetailPageUrl = "~/platypus-toys" });
            // Saved but unpublished articles and products are not indexed.
            Assert.Empty(await Suggest("platypus"));

            await PublishPage("/platypus-news", "Platypus news page");
            // The upper-case path still matches the lower-case product DetailPageUrl, so the path
            // is matched without regard to case.
            await PublishPage("/Platypus-Toys", "Platypus toys page");
            await PublishPage("/platypus", "Platypus page");
            // Only the page that is not a detail page of an article or product is indexed.
            Assert.Equal(new[] { "/platypus" }, await Suggest("platypus"));
        }

        [Fact]
        public async Task MovingAPageMovesEveryRecordUnderItsOldPath()
        {
            var id = await PublishPage("/dingo", "Dingo home");
            await PublishPage("/dingo/pups", "Dingo pups");
            await PublishPage("/about/dingo", "Dingo list");
            await PublishPage("/dingoes", "Dingo pack");
            // Moving /dingo to /wild/dingo also moves /dingo/pups. /dingoes only shares the
            // characters, not a path segment, so it stays; /about/dingo does not start with the
            // old path and stays too.
            await Post(_host.Admin(), "/HostAdmin/MovePage/" + id + "?url=/wild/dingo");
            Assert.Equal(new[] { "/about/dingo", "/dingoes", "/wild/dingo", "/wild/dingo/pups" }, (await Suggest("dingo")).OrderBy(m => m));
        }

        [Fact]
        public void EachCultureHasItsAnalyzerAndIndexFolder()
        {
            var analyzers = Service<IAnalyzerManger>();
            Assert.IsType<ChineseAnalyzer>(analyzers.Get("zh-CN"));
            Assert.IsType<TraditionalChineseAnalyzer>(analyzers.Get("zh-TW"));
            Assert.IsType<EnglishAnalyzer>(analyzers.Get("en-US"));
            // A culture with no analyzer of its own gets a CultureAnalyzer whose SupportedCulture
            // is just that code.
            Assert.Equal(new[] { "fr-FR" }, Assert.IsType<CultureAnalyzer>(analyzers.Get("fr-FR")).SupportedCulture);
            // The same instance is returned on each call, so the analyzer for a culture is created
            // once.
            Assert.Same(analyzers.Get("fr-FR"), analyzers.Get("fr-FR"));

            var searchService = Service<ISearchService>();
            // Indexing the first fr-FR page creates that culture's folder with Lucene's
            // segments.gen.
            searchService.Index(new WebPage { Host = "localhost", PathAndQuery = "/fr/koala", Culture = "fr-FR", Title = "Le koala", Lastmod = DateTime.Now });
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(PluginBase.GetPath<ALDAVAN.Search.SearchPlug>(), "Index_Data", "fr-FR", "segments.gen")));
            // After that, GetAll lists the fr-FR analyzer.
            Assert.Contains(analyzers.GetAll(), m => m.SupportedCulture[0] == "fr-FR");
        }

        [Fact]
        public void KeywordsAreTheWordsOfTheQueryOnce()
        {
            var searchService = Service<ISearchService>();
            // Keywords are lower-cased, with punctuation, the word "the" and repeats dropped. For
            // example, "The Quick, quick FOX!" gives quick, fox.
            Assert.Equal(new[] { "quick", "fox" }, searchService.ParseKeyWords("The Quick, quick FOX!"));
            // Whitespace alone gives no keywords.
            Assert.Empty(searchService.ParseKeyWords("  "));
            var chinese = Service<IAnalyzerManger>().Get("zh-CN").GetAnalyzer().GetTokenStream("Title", "我爱北京天安门");
            // Lucene's TokenStream contract: add the attribute before Reset, call Reset before
            // IncrementToken, then End and Dispose when done.
            var term = chinese.AddAttribute<Lucene.Net.Analysis.TokenAttributes.ICharTermAttribute>();
            chinese.Reset();
            var words = new List<string>();
            while (chinese.IncrementToken())
            {
                words.Add(term.ToString());
            }
            chinese.End();
            chinese.Dispose();
            // The Chinese analyzer splits the sentence into words, so "北京" is a term of its own.
            Assert.Contains("北京", words);
        }

        [Fact]
        public async Task SearchGivesTenHitsAPageAndCountsThemAll()
        {
            var searchService = Service<ISearchService>();
            for (var i = 0; i < 12; i++)
            {
                searchService.Index(new WebPage { Host = "localhost", PathAndQuery = "/echidna/" + i, Culture = "en-US", Title = "Echidna " + i, Lastmod = DateTime.Now });
            }
            // This page is on another host and must not be counted in localhost's results.
            searchService.Index(new WebPage { Host = "example.org", PathAndQuery = "/echidna", Culture = "en-US", Title = "Echidna elsewhere", Lastmod = DateTime.Now });
            // A new Pagin is page 0, which holds 10 hits.
            var first = new Pagin();
            Assert.Equal(10, searchService.Search("localhost", "echidna", first).Count());
            var second = new Pagin { PageIndex = 1 };
            Assert.Equal(2, searchService.Search("localhost", "echidna", second).Count());
            // After the second search, RecordCount holds all 12 hits, not just the 2 on that page.
            Assert.Equal(12, second.RecordCount);

            var html = await _host.Anonymous().GetStringAsync("/SiteSearch/Search?q=echidna&p=1");
            // Page p=1 shows the 2 remaining hits as list items.
            Assert.Equal(2, Regex.Matches(html, "<li>").Count);
            // Page numbers are shown one-based: the link for p=1 is labelled 2.
            Assert.Contains("href=\"/SiteSearch/Search?q=echidna&amp;p=1\">2</a>", html);
        }
    }
}
