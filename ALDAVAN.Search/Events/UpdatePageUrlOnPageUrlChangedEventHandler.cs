/*
 * When a page's URL changes, re-files the current host's indexed entries that lie at or under the
 * old URL. The event data carries the old URL. Both it and the page's new URL may start with "~/",
 * which ToPath turns into "/"; a null event payload skips the whole update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Easy;
using ALDAVAN.Article.Models;
using ALDAVAN.Event;
using ALDAVAN.Page;
using ALDAVAN.Search.Models;
using ALDAVAN.Search.Service;

namespace ALDAVAN.Search.Events
{
    public class UpdatePageUrlOnPageUrlChangedEventHandler : IEventHandler
    {
        private readonly ISearchService _searchService;
        private readonly IHostOptionProvider _hostOptionProvider;
        public UpdatePageUrlOnPageUrlChangedEventHandler(ISearchService searchService,IHostOptionProvider hostOptionProvider)
        {
            _searchService = searchService;
            _hostOptionProvider = hostOptionProvider;
        }
        public void Handle(object entity, EventArg e)
        {
            if (entity is PageEntity page && e.Data != null)
            {
                string oldUrl = ToPath(e.Data.ToString());
                // Only the page and what lies under it move: old "/news" takes "/news/a" and
                // "/news?id=1", but not "/newsroom".
                var webPages = _searchService.GetByUrlStartsWith(_hostOptionProvider.GetHost(), oldUrl)
                    .Where(m => m.PathAndQuery.Length == oldUrl.Length || "/?".Contains(m.PathAndQuery[oldUrl.Length]));
                // Each entry is removed under its old path before the path is rewritten, then
                // indexed again. E.g. old "~/news" and new "~/press": "/news/a?x=1" keeps
                // "/a?x=1", becomes "~/press/a?x=1", then "/press/a?x=1".
                foreach (var webPage in webPages)
                {
                    _searchService.Remove(webPage);
                    webPage.PathAndQuery = ToPath(page.Url + webPage.PathAndQuery.Substring(oldUrl.Length));
                    _searchService.Index(webPage);
                }
            }
        }
        string ToPath(string url) => url.Replace("~/", "/");
    }
}
