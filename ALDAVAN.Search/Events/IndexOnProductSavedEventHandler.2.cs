/*
 * Indexes a saved product: the product is turned into its web pages by the converter, and each
 * page is passed to the search service. Entities other than ProductEntity are ignored.
 */
using System;
using ALDAVAN.Event;
using ALDAVAN.Product.Models;
using ALDAVAN.Search.Service;

namespace ALDAVAN.Search.Events
{
    public class IndexOnProductSavedEventHandler : IEventHandler
    {
        private readonly ISearchService _searchService;
        private readonly IWebPageConverter _webPageConverter;

        public IndexOnProductSavedEventHandler(ISearchService searchService, IWebPageConverter webPageConverter)
        {
            _searchService = searchService;
            _webPageConverter = webPageConverter;
        }

        public void Handle(object entity, EventArg e)
        {
            if (entity is ProductEntity product)
            {
                // WebPageConverter gives an empty array for an unpublished product or one with no
                // public URL, so such a save indexes nothing.
                var webPages = _webPageConverter.ConvertFromProduct(product);
                foreach (var page in webPages)
                {
                    _searchService.Index(page);
                }
            }
        }
    }
}
