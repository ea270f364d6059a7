/*
 * Rewrites stored widget links when a page URL changes. It selects rows whose DetailPageUrl or
 * MoreLink equals the old URL or lies beneath it. In each, it replaces that prefix with the new
 * URL and saves all selected rows together.
 */
using System;
using System.Linq;
using Easy;
using Easy.RepositoryPattern;
using Microsoft.EntityFrameworkCore;
using ALDAVAN.Video.Models;

namespace ALDAVAN.Video.Service
{
    public class VideoTopWidgetDataService : ServiceBase<VideoTopWidget>, IVideoTopWidgetDataService
    {
        public VideoTopWidgetDataService(IApplicationContext applicationContext, DbContext dbContext) : base(applicationContext, dbContext)
        {
        }

        public void UpdateDetailPageUrl(string oldUrl, string newUrl)
        {
            // Appending "/" limits matches to the URL itself and its sub-paths. "/video" matches
            // "/video/detail" but not "/videos".
            var data = Get(m => m.DetailPageUrl == oldUrl || m.DetailPageUrl.StartsWith(oldUrl + "/") || m.MoreLink == oldUrl || m.MoreLink.StartsWith(oldUrl + "/"));
            foreach (var item in data)
            {
                if (item.DetailPageUrl == oldUrl || item.DetailPageUrl?.StartsWith(oldUrl + "/") == true)
                {
                    // The old prefix is swapped for the new one and the rest is kept. With old
                    // "/video" and new "/media", "/video/detail" becomes "/media/detail".
                    item.DetailPageUrl = newUrl + item.DetailPageUrl.Substring(oldUrl.Length);
                }
                if (item.MoreLink == oldUrl || item.MoreLink?.StartsWith(oldUrl + "/") == true)
                {
                    item.MoreLink = newUrl + item.MoreLink.Substring(oldUrl.Length);
                }
            }
            // Every selected row is saved, including rows where only one of the two fields
            // changed.
            UpdateRange(data.ToArray());
        }
    }
}
