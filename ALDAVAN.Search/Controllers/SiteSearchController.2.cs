/*
 * MVC controller for site search. Index lets a user with Search_Manage queue a crawl of the site.
 * Search and GetSuggestions query the index for the current host with paging, and OpenSearch
 * returns the site's OpenSearch description as XML. Services are resolved per request from the
 * request's container.
 */
using Easy.Mvc.Authorize;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Threading.Tasks;
using ALDAVAN.Search.Models;
using ALDAVAN.Search.Service;

namespace ALDAVAN.Search.Controllers
{
    public class SiteSearchController : Controller
    {
        private readonly IHostOptionProvider _hostOptionProvider;
        public SiteSearchController(IHostOptionProvider hostOptionProvider)
        {
            _hostOptionProvider = hostOptionProvider;
        }
        [DefaultAuthorize(Policy = "Search_Manage")]
        public IActionResult Index()
        {
            return View();
        }
        [DefaultAuthorize(Policy = "Search_Manage"), HttpPost, ValidateAntiForgeryToken]
        public async Task<IActionResult> Index(string token)
        {
            // The crawl starts from the site's sitemap.xml on the current origin.
            var crawlQueue = HttpContext.RequestServices.GetService<ICrawlQueue>();
            var host = HttpContext.RequestServices.GetService<IHostOptionProvider>();
            await crawlQueue.PushNewCrawlTask(host.GetOrigin(), "/sitemap.xml");
            // Tells the view that a crawl request was queued.
            ViewBag.RequestUpdate = true;
            return View();
        }

        public IActionResult Search(string q, int? p)
        {
            // When q is empty the action URL carries no query string, so the page parameter opens
            // one with "?". Otherwise it is appended with "&", e.g. "...?q=car&p={0}".
            Pagin pagin = new Pagin
            {
                PageIndex = p ?? 0,
                BaseUrlFormat = Url.Action("Search", new { q = q }) + (string.IsNullOrEmpty(q) ? "?p={0}" : "&p={0}")
            };
            var searchService = HttpContext.RequestServices.GetService<ISearchService>();
            var hostOptionProvider = HttpContext.RequestServices.GetService<IHostOptionProvider>();
            // Search fills pagin.RecordCount as it runs, so the same Pagin object passed here
            // carries the total to the view.
            return View(new SearchResult
            {
                Query = q,
                KeyWorlds = searchService.ParseKeyWords(q),
                WebPages = searchService.Search(_hostOptionProvider.GetHost(), q, pagin),
                Pagination = pagin,
                Host = hostOptionProvider.GetOrigin()
            });
        }

        public IActionResult OpenSearch()
        {
            var openSearchService = HttpContext.RequestServices.GetService<IOpenSearchService>();
            var xml = openSearchService.GetOpenSearchXML();
            // The XML string is returned unchanged with content type application/xml.
            return Content(xml, "application/xml");
        }

        /// <summary>
        /// The first ten search hits serve as suggestions, returned as title and path only.
        /// </summary>
        public IActionResult GetSuggestions(string q)
        {
            Pagin pagin = new Pagin
            {
                PageIndex = 0,
                BaseUrlFormat = Url.Action("Search", new { q = q }) + "&p={0}",
                PageSize = 10
            };

            var searchService = HttpContext.RequestServices.GetService<ISearchService>();
            var webpages = searchService.Search(_hostOptionProvider.GetHost(), q, pagin);
            // Only title and path go to the client, serialized as a JSON array of objects.
            return Json(webpages.Select(m => new { Title = m.Title, Url = m.PathAndQuery }));
        }
    }
}
