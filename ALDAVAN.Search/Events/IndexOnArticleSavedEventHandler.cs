/*
 * Keeps the search index in step when an article is saved: each public URL the converter derives
 * from the article becomes one indexed WebPage. Other entity types are ignored. An unpublished
 * article, or one with no public URLs, yields no pages, so nothing is indexed.
 */
using System;
using System.Linq;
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
                var webPages = _webPageConverter.ConvertFromArticle(article);
                foreach (var webPage in webPages)
                {
                    _searchService.Index(webPage);
                }
            }
        }
    }
}
