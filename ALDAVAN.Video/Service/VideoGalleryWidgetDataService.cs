/*
 * Rewrites the detail page URL stored on video gallery widgets after a page URL changes, then
 * saves the changed widgets in one batch update, or makes no update call when none changed.
 */
using System.Collections.Generic;
using System.Linq;
using Easy.Extend;
using ALDAVAN.Video.Models;
using ALDAVAN.Widget;

namespace ALDAVAN.Video.Service
{
    public class VideoGalleryWidgetDataService : IVideoGalleryWidgetDataService
    {
        private readonly IWidgetBasePartService _widgetBasePartService;
        public VideoGalleryWidgetDataService(IWidgetBasePartService widgetBasePartService)
        {
            _widgetBasePartService = widgetBasePartService;
        }

        public void UpdateDetailPageUrl(string oldUrl, string newUrl)
        {
            var widgets = _widgetBasePartService.GetAllWidgets<VideoGalleryWidgetService, VideoGalleryWidget>();
            var updatingWidgets = new List<VideoGalleryWidget>();
            foreach (var widget in widgets)
            {
                if (widget.DetailPageUrl.IsNullOrEmpty()) continue;

                // This matches the old URL itself or any path beneath it, ignoring case, and keeps
                // the tail. With old /video and new /media, /Video/list becomes /media/list, while
                // /videos is left alone because it lacks the slash.
                if (widget.DetailPageUrl.Equals(oldUrl, System.StringComparison.OrdinalIgnoreCase) ||
                    widget.DetailPageUrl.StartsWith(oldUrl + "/", System.StringComparison.OrdinalIgnoreCase))
                {
                    widget.DetailPageUrl = newUrl + widget.DetailPageUrl.Substring(oldUrl.Length);
                    updatingWidgets.Add(widget);
                }
            }

            if (updatingWidgets.Any())
            {
                _widgetBasePartService.UpdateWidgets(updatingWidgets.ToArray());
            }
        }
    }
}
