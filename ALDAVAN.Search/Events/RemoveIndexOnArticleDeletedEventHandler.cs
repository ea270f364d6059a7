/*
 * Removes an article's entries from the index on delete by rebuilding the same WebPages that
 * saving produced and passing each one to Remove. The converter returns nothing for an unpublished
 * article, so such an article removes no entries. The paths removed are those the URL service
 * reports at deletion time.
 */
using System.Collections.Generic;
using ALDAVAN.Article.Models;
using ALDAVAN.Event;
using ALDAVAN.Product.Models;
using ALDAVAN.Search.Service;

namespace ALDAVAN.Search.Events
{
    public class RemoveIndexOnArticleDeletedEventHandler : IEventHandler
    {
        private readonly ISearchService _searchService;
        private readonly IWebPageConverter _webPageConverter;
        public RemoveIndexOnArticleDeletedEventHandler(ISearchService searchService, IWebPageConverter webPageConverter)
        {
            _searchService = searchService;
            _webPageConverter = webPageConverter;
        }
        public void Handle(object entity, EventArg e)
        {
            if (entity is ArticleEntity article)
            {
                var webPages = _webPageConverter.ConvertFromArticle(article);
                foreach (var webPage in webPages)
                {
                    _searchService.Remove(webPage);
                }
            }
        }
    }
}
