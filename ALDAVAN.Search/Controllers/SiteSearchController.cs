/*
 * Serves site search: an admin page that queues a crawl of the site's sitemap, the themed results
 * page, an OpenSearch description document and a JSON suggestion list. Search and GetSuggestions
 * both pass a Pagin to ISearchService.Search together with the host from GetHost, so only that
 * host's pages are matched. The results view also receives the full origin from GetOrigin.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using ALDAVAN.Filter;
using ALDAVAN.Search.Models;
using ALDAVAN.Search.Service;
using ALDAVAN.Widget;
using Easy.Extend;
using Easy.MetaData;
using Easy.Mvc.Authorize;
using Easy.Mvc.Controllers;

namespace ALDAVAN.Search.Controllers
{
    public class SiteSearchController : Controller
    {
        /// <summary>
        /// Host provider from the constructor, used by Search and GetSuggestions to pick which
        /// host's indexed pages are searched.
        /// </summary>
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
        /// <summary>
        /// Queues one crawl task for the sitemap path under the site origin. It then re-renders the
        /// same view with ViewBag.RequestUpdate set, so the page can show that an update was
        /// requested.
        /// </summary>
        [DefaultAuthorize(Policy = "Search_Manage")]
        [ValidateAntiForgeryToken]
        [HttpPost]
        public async Task<IActionResult> Index(string token)
        {
            var service = HttpContext.RequestServices.GetService<ICrawlQueue>();
            var hostOptionProvider = HttpContext.RequestServices.GetService<IHostOptionProvider>();

            await service.PushNewCrawlTask(hostOptionProvider.GetOrigin(), "/sitemap.xml");
            ViewBag.RequestUpdate = true;
            return View();
        }
        /// <summary>
        /// A missing p means page index 0. Url.Action carries q, so the format looks like
        /// "…Search?q=shoes&amp;p={0}" ("…Search?p={0}" without q), and the pager fills in the page
        /// number.
        /// </summary>
        [Themed]
        public IActionResult Search(string q, int? p)
        {
            var pagination = new Pagin
            {
                PageIndex = p ?? 0,
                BaseUrlFormat = Url.Action("Search", new { q }) + (string.IsNullOrEmpty(q) ? "?p={0}" : "&p={0}")
            };
            var searchService = HttpContext.RequestServices.GetService<ISearchService>();
            var hostOptionProvider = HttpContext.RequestServices.GetService<IHostOptionProvider>();
            // KeyWorlds holds the query as split by ParseKeyWords, kept beside the raw query.
            // WebPages is the requested page of hits, read from the pagination filled in above.
            return View(new SearchResult
            {
                Query = q,
                KeyWorlds = searchService.ParseKeyWords(q),
                WebPages = searchService.Search(_hostOptionProvider.GetHost(), q, pagination),
                Pagination = pagination,
                Host = hostOptionProvider.GetOrigin()
            });
        }
        public IActionResult OpenSearch()
        {
            var service = HttpContext.RequestServices.GetService<IOpenSearchService>();
            var xml = service.GetOpenSearchXML();
            return Content(xml, "application/xml");
        }
        /// <summary>
        /// Page 0 with PageSize 10 gives at most ten hits. Each hit becomes a Title plus a Url
        /// taken from PathAndQuery, so it has no host, and the list is returned as a JSON array.
        /// </summary>
        public IActionResult GetSuggestions(string q)
        {
            var pagination = new Pagin
            {
                PageIndex = 0,
                BaseUrlFormat = Url.Action("Search", new { q }) + "&p={0}",
                PageSize = 10
            };
            var searchService = HttpContext.RequestServices.GetService<ISearchService>();
            var webPages = searchService.Search(_hostOptionProvider.GetHost(), q, pagination);
            return Json(webPages.Select(m => new { Title = m.Title, Url = m.PathAndQuery }));
        }
    }
}
