/*
 * Indexes a saved article: the article is turned into its web pages by the converter, and each
 * page is passed to the search service. Entities other than ArticleEntity are ignored.
 */
using System;
using ALDAVAN.Article.Models;
using ALDAVAN.Event;
using ALDAVAN.Search.Service;

namespace ALDAVAN.Search.Events
{
    public class IndexOnArticleSavedEventHandler : IEventHandler
    {
        private readonly ISearchService _searchService;
        private readonly IWebPageConverter _webPageConverter;

        public IndexOnArticleSavedEventHandler(ISearchService searchService, IWebPageConverter webPageConverter)
        {
            _searchService = searchService;
            _webPageConverter = webPageConverter;
        }

        public void Handle(object entity, EventArg e)
        {
            if (entity is ArticleEntity article)
            {
                // WebPageConverter gives an empty array for an unpublished article or one with no
                // public URL, so such a save indexes nothing.
                var webPages = _webPageConverter.ConvertFromArticle(article);
                foreach (var page in webPages)
                {
                    _searchService.Index(page);
                }
            }
        }
    }
}
