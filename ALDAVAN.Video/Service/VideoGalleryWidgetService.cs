/*
 * Builds the view model for a video gallery widget by loading the widget's gallery and listing its
 * videos for the current culture in gallery order. Items without a video, or not Actived, are
 * skipped, and only published videos are listed.
 */
using System.Linq;
using Easy;
using ALDAVAN.Video.Models;
using ALDAVAN.Video.ViewModel;
using ALDAVAN.Widget;

namespace ALDAVAN.Video.Service
{
    public class VideoGalleryWidgetService : SimpleWidgetService<VideoGalleryWidget>
    {
        private readonly IVideoService _videoService;
        private readonly IVideoGalleryService _videoGalleryService;
        public VideoGalleryWidgetService(IWidgetBasePartService widgetBasePartService,
            IApplicationContext applicationContext,
            CMSDbContext dbContext,
            IVideoService videoService,
            IVideoGalleryService videoGalleryService)
            : base(widgetBasePartService, applicationContext,dbContext)
        {
            _videoService = videoService;
            _videoGalleryService = videoGalleryService;
        }

        public override object Display(WidgetDisplayContext widgetDisplayContext)
        {
            var widget = widgetDisplayContext.Widget as VideoGalleryWidget;
            VideoGalleryWidgetViewModel model = new VideoGalleryWidgetViewModel() { Widget = widget };
            var gallery = _videoGalleryService.Get(widget.VideoGalleryId);
            // A missing or empty gallery gives an empty sequence rather than null, so the view
            // always receives a list to iterate.
            if (gallery == null || gallery.Videos.Count() == 0)
            {
                model.Videos = Enumerable.Empty<VideoEntity>();
            }
            else
            {
                var videoIds = gallery.Videos.Where(m => m.Video != null && m.Status == (int)DataStatus.Actived).Select(m => m.Video.VideoID.ToString()).ToArray();
                var cultureId = ApplicationContext.Current().CurrentCulture.CultureID;
                // Videos are sorted by their position in videoIds, so ids ["7", "3"] show 7 before
                // 3 whatever order the query returns. ToList fixes the sorted result before it is
                // stored on the model.
                var videos = _videoService.Get(m => videoIds.Contains(m.ContentID) &&
                m.CultureID == cultureId && m.IsPublish)
                                   .OrderBy(m => System.Array.IndexOf(videoIds, m.ContentID));
                model.Videos = videos.ToList();
            }
            return model;
        }
    }
}
