/*
 * Handles a page-deleted event by converting the page into a search record and asking the search
 * service to remove it; events whose entity is not a PageEntity do nothing.
 */
using System.Collections.Generic;
using ALDAVAN.Event;
using ALDAVAN.Page;
using ALDAVAN.Search.Service;

namespace ALDAVAN.Search.Events
{
    /// <summary>
    /// Removes the page's record. Detail-page URLs convert to null, so those records are left
    /// untouched.
    /// </summary>
    public class RemoveIndexOnPageDeletedEventHandler : IEventHandler
    {
        private readonly ISearchService _searchService;
        private readonly IWebPageConverter _webPageConverter;
        public RemoveIndexOnPageDeletedEventHandler(ISearchService searchService, IWebPageConverter webPageConverter)
        {
            _searchService = searchService;
            _webPageConverter = webPageConverter;
        }
        public void Handle(object entity, EventArg e)
        {
            if (entity is PageEntity page)
            {
                // Builds the record with the same converter call the publish handler uses before
                // indexing.
                var webPage = _webPageConverter.ConvertFromPage(page);
                if (webPage != null)
                {
                    _searchService.Remove(webPage);
                }
            }
        }
    }
}
