/*
 * Product counterpart of the article save handler: on save, each public URL of a published product
 * is indexed as its own WebPage, with the title, SEO keywords and SEO description taken from the
 * product. Non-product entities, unpublished products and products without public URLs index
 * nothing.
 */
using System;
using System.Linq;
using ALDAVAN.Article.Models;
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
                var webPages = _webPageConverter.ConvertFromProduct(product);
                foreach (var webPage in webPages)
                {
                    _searchService.Index(webPage);
                }
            }
        }
    }
}
