/*
 * Indexes a published CMS page as a single WebPage. The converter returns null when the page's URL
 * is an article or product detail page, and such pages are skipped here. Articles and products are
 * indexed through their own save handlers.
 */
using System;
using System.Linq;
using ALDAVAN.Event;
using ALDAVAN.Page;
using ALDAVAN.Search.Models;
using ALDAVAN.Search.Service;

namespace ALDAVAN.Search.Events
{
    public class IndexOnPagePublishedEventHandler : IEventHandler
    {
        private readonly ISearchService _searchService;
        private readonly IWebPageConverter _webPageConverter;
        public IndexOnPagePublishedEventHandler(ISearchService searchService, IWebPageConverter webPageConverter)
        {
            _searchService = searchService;
            _webPageConverter = webPageConverter;
        }
        public void Handle(object entity, EventArg e)
        {
            if (entity is PageEntity page)
            {
                var webPage = _webPageConverter.ConvertFromPage(page);
                if (webPage != null)
                {
                    _searchService.Index(webPage);
                }
            }
        }
    }
}
