/*
 * Removes a deleted product from the search index. The product's web pages are rebuilt with the
 * same converter used for indexing, so the entries removed match those that were added.
 */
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
                // An unpublished product converts to no pages, so deleting it removes nothing from
                // the index.
                var webPages = _webPageConverter.ConvertFromProduct(product);
                foreach (var webPage in webPages)
                {
                    _searchService.Remove(webPage);
                }
            }
        }
    }
}
