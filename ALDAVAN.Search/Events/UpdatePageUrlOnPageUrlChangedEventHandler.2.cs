/*
 * Moves index entries when a page's URL changes. The event data holds the old URL. Every entry on
 * the current host whose path is that URL, or lies under it, is removed and indexed again under
 * the new prefix.
 */
using System;
using System.Linq;
using ALDAVAN.Event;
using ALDAVAN.Page;
using ALDAVAN.Search.Service;

namespace ALDAVAN.Search.Events
{
    public class UpdatePageUrlOnPageUrlChangedEventHandler : IEventHandler
    {
        private readonly ISearchService _searchService;
        private readonly IHostOptionProvider _hostOptionProvider;
        public UpdatePageUrlOnPageUrlChangedEventHandler(ISearchService searchService, IHostOptionProvider hostOptionProvider)
        {
            _searchService = searchService;
            _hostOptionProvider = hostOptionProvider;
        }

        public void Handle(object entity, EventArg e)
        {
            if (entity is PageEntity page && e.Data != null)
            {
                // A virtual old URL such as "~/a" becomes "/a". Its length is the prefix cut from
                // each entry.
                var oldUrl = ToPath(e.Data.ToString());
                // Only the page and what lies under it move: old "/a" takes "/a/x" and "/a?p=1",
                // but not "/ab".
                var pages = _searchService.GetByUrlStartsWith(_hostOptionProvider.GetHost(), oldUrl)
                    .Where(m => m.PathAndQuery.Length == oldUrl.Length || "/?".Contains(m.PathAndQuery[oldUrl.Length]));
                foreach (var item in pages)
                {
                    _searchService.Remove(item);
                    // Example: old "/a", page.Url "~/b" and entry "/a/x?p=1" give "~/b/x?p=1",
                    // which ToPath turns into "/b/x?p=1".
                    item.PathAndQuery = ToPath(page.Url + item.PathAndQuery.Substring(oldUrl.Length));
                    _searchService.Index(item);
                }
            }
        }

        /// <summary>
        /// Replaces every "~/" in the string, not only a leading one.
        /// </summary>
        string ToPath(string url)
        {
            return url.Replace("~/", "/");
        }
    }
}
