/*
 * Removes a product's entries on delete by rebuilding its WebPages through the converter and
 * passing each to Remove. An unpublished product, or one whose URL service reports no public URLs,
 * yields no pages, so nothing is removed. Other entity types are ignored.
 */
using System.Collections.Generic;
using ALDAVAN.Event;
using ALDAVAN.Product.Models;
using ALDAVAN.Search.Service;

namespace ALDAVAN.Search.Events
{
    public class RemoveIndexOnProductDeletedEventHandler : IEventHandler
    {
        private readonly ISearchService _searchService;
        private readonly IWebPageConverter _webPageConverter;
        public RemoveIndexOnProductDeletedEventHandler(ISearchService searchService, IWebPageConverter webPageConverter)
        {
            _searchService = searchService;
            _webPageConverter = webPageConverter;
        }
        public void Handle(object entity, EventArg e)
        {
            if (entity is ProductEntity product)
            {
                var webPages = _webPageConverter.ConvertFromProduct(product);
                foreach (var webPage in webPages)
                {
                    _searchService.Remove(webPage);
                }
            }
        }

    }
}
