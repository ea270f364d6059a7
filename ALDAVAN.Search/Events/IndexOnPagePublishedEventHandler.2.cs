/*
 * Indexes a published page by turning the PageEntity into a single web page and passing it to the
 * search service. Other entities are ignored.
 */
using System;
using ALDAVAN.Event;
using ALDAVAN.Page;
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
                // ConvertFromPage returns null when the page URL is an article or product detail
                // page, so those pages stay out of the index.
                if (webPage != null)
                {
                    _searchService.Index(webPage);
                }
            }
        }
    }
}
