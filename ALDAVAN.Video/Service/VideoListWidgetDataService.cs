/*
 * Updates the detail page URL on stored video list widgets when a page URL changes. It swaps the
 * old prefix on exact or child-path matches, e.g. /video/list becoming /media/list, and saves them
 * with one UpdateRange call.
 */
using System.Linq;
using Easy;
using Microsoft.EntityFrameworkCore;
using ALDAVAN.Video.Models;
using Easy.RepositoryPattern;

namespace ALDAVAN.Video.Service
{
    public class VideoListWidgetDataService : ServiceBase<VideoListWidget>, IVideoListWidgetDataService
    {
        public VideoListWidgetDataService(Easy.IApplicationContext applicationContext, CMSDbContext dbContext)
            : base(applicationContext, dbContext)
        {

        }

        public void UpdateDetailPageUrl(string oldUrl, string newUrl)
        {
            var widgets = Get(m => m.DetailPageUrl == oldUrl || m.DetailPageUrl.StartsWith(oldUrl + "/"));
            foreach (var widget in widgets)
            {
                widget.DetailPageUrl = newUrl + widget.DetailPageUrl.Substring(oldUrl.Length);
            }
            // UpdateRange is called even when no widget matched, with an empty array.
            UpdateRange(widgets.ToArray());
        }
    }
}
