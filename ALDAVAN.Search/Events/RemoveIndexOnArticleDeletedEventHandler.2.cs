/*
 * Removes a deleted article from the search index. The article's web pages are rebuilt with the
 * same converter used for indexing, so the entries removed match those that were added.
 */
using ALDAVAN.Article.Models;
using ALDAVAN.Event;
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
                // An unpublished article converts to no pages, so deleting it removes nothing from
                // the index.
                var webPages = _webPageConverter.ConvertFromArticle(article);
                foreach (var webPage in webPages)
                {
                    _searchService.Remove(webPage);
                }
            }
        }
    }
}
