/*
 * Builds the view model for a widget that shows one chosen video. It looks the video up by VideoId
 * through GetByCulture, or else by VideoName in the current culture. If it finds one, it bumps the
 * view counter and returns the video as Current. If neither lookup finds a video, it returns null
 * instead of a model.
 */
using Easy;
using Easy.Extend;
using Microsoft.EntityFrameworkCore;
using ALDAVAN.Video.Models;
using ALDAVAN.Video.ViewModel;
using ALDAVAN.Widget;

namespace ALDAVAN.Video.Service
{
    public class VideoSpecialDetailWidgetService : SimpleWidgetService<VideoSpecialDetailWidget>
    {
        private readonly IVideoService _videoService;
        public VideoSpecialDetailWidgetService(IWidgetBasePartService widgetService,
            IVideoService videoService,
            IApplicationContext applicationContext,
            CMSDbContext dbContext) :
            base(widgetService, applicationContext, dbContext)
        {
            _videoService = videoService;
        }

        public override object Display(WidgetDisplayContext widgetDisplayContext)
        {
            var model = new VideoDetailViewModel();
            var widget = widgetDisplayContext.Widget as VideoSpecialDetailWidget;
            VideoEntity videoEntity = null;
            // A null VideoId becomes 0, which sends the lookup to the name branch.
            var videoId = widget.VideoId.GetValueOrDefault();
            // The current culture is read by casting ApplicationContext to CMSApplicationContext.
            // It is used only for the name lookup.
            var cultureId = (ApplicationContext as CMSApplicationContext).CurrentCulture.CultureID;
            if (videoId > 0)
            {
                videoEntity = _videoService.GetByCulture(videoId);
            }
            else if (widget.VideoName.IsNotNullAndWhiteSpace())
            {
                videoEntity = _videoService.GetByName(widget.VideoName, cultureId);
            }
            if (videoEntity == null)
            {
                return null;
            }
            
            // Each display saves Counter + 1, so every render of this widget counts as one view.
            _videoService.IncreaseCount(videoEntity);

            model.Current = videoEntity;
            return model;
        }
    }
}
