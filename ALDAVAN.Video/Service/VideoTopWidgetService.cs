/*
 * Handles a widget that lists the newest published videos of chosen types. The chosen type IDs are
 * kept in a separate widget-to-type relation store keyed by widget ID. SaveRelation writes them,
 * FulfillRelation loads them into VideoTypeIDs, and RemoveRelation deletes them. Display reads
 * VideoTypeIDs to filter videos in the current culture, then orders them by PublishDate and cuts
 * the list to the widget's Tops count.
 */
using Easy;
using Easy.Extend;
using Easy.RepositoryPattern;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using ALDAVAN.Video.Models;
using ALDAVAN.Video.ViewModel;
using ALDAVAN.Widget;

namespace ALDAVAN.Video.Service
{
    public class VideoTopWidgetService : WidgetService<VideoTopWidget>
    {
        private readonly IVideoService _videoService;
        private readonly IWidgetVideoTypeRelationService _widgetVideoTypeRelationService;
        public VideoTopWidgetService(IWidgetBasePartService widgetService, IVideoService videoService,
            IApplicationContext applicationContext, IVideoTypeService videoTypeService, ALDAVAN.CMSDbContext dbContext, IWidgetVideoTypeRelationService widgetVideoTypeRelationService) : base(widgetService, applicationContext, dbContext)
        {
            _videoService = videoService;
            _widgetVideoTypeRelationService = widgetVideoTypeRelationService;
        }
        public override WidgetBase GetDefault(WidgetBase widget)
        {
            // The widget is returned unchanged, with no default values filled in.
            return widget;
        }
        protected override void SaveRelation(VideoTopWidget item)
        {
            // Writing the relation rows is handed to the relation service in a single call, with
            // the widget ID and the chosen type IDs.
            _widgetVideoTypeRelationService.SaveRelation(item.ID, item.VideoTypeIDs);
        }
        protected override void FulfillRelation(VideoTopWidget item)
        {
            // Display relies on this load, because the video filter reads VideoTypeIDs.
            item.VideoTypeIDs = _widgetVideoTypeRelationService.GetVideoTypesByWidgetID(item.ID).ToArray();
        }
        protected override void RemoveRelation(VideoTopWidget item)
        {
            _widgetVideoTypeRelationService.Remove(m => m.WidgetId == item.ID);
        }

        public override object Display(WidgetDisplayContext widgetDisplayContext)
        {
            var widget = widgetDisplayContext.Widget as VideoTopWidget;
            var cultureId = ApplicationContext.Current().CurrentCulture.CultureID;
            var viewModel = new VideoTopWidgetViewModel
            {
                Widget = widget
            };
            var categoryIds = widget.VideoTypeIDs;
            // Only published videos in the current culture whose types include one of the widget's
            // types are listed. An empty type list yields no videos. Newest PublishDate comes
            // first, and a null Tops count allows ten.
            viewModel.Videos = _videoService.Get(m => m.CultureID == cultureId && m.IsPublish && m.VideoTypes.Any(t => categoryIds.Contains(t.ID)))
                .OrderByDescending(m => m.PublishDate).Take(widget.Tops.GetValueOrDefault(10));

            return viewModel;
        }
    }
}
