/*
 * Loads, saves and renders the video type widget. Its relation overrides keep VideoTypeIDs in the
 * widget–type relation table. Display reads the chosen types back, keeps those of the current
 * culture, sorts them by DisplayOrder or else ID, and wraps them in VideoTypeWidgetViewModel.
 */
using System.Linq;
using Easy;
using ALDAVAN.Video.Models;
using ALDAVAN.Video.ViewModel;
using ALDAVAN.Widget;

namespace ALDAVAN.Video.Service
{
    /// <summary>The widget's video types in the current culture, each linking to TargetPage.</summary>
    public class VideoTypeWidgetService : WidgetService<VideoTypeWidget>
    {
        private readonly IVideoTypeService _videoTypeService;
        private readonly IWidgetVideoTypeRelationService _widgetVideoTypeRelationService;
        public VideoTypeWidgetService(IWidgetBasePartService widgetService, IVideoTypeService videoTypeService,
            IApplicationContext applicationContext, CMSDbContext dbContext, IWidgetVideoTypeRelationService widgetVideoTypeRelationService)
            : base(widgetService, applicationContext, dbContext)
        {
            _videoTypeService = videoTypeService;
            _widgetVideoTypeRelationService = widgetVideoTypeRelationService;
        }
        protected override void SaveRelation(VideoTypeWidget item)
        {
            // Replaces this widget's type rows with item.VideoTypeIDs. Repeated IDs are stored
            // once, and null or empty clears the set.
            _widgetVideoTypeRelationService.SaveRelation(item.ID, item.VideoTypeIDs);
        }
        protected override void FulfillRelation(VideoTypeWidget item)
        {
            // Reloads VideoTypeIDs from the relation rows, so Display gets the saved selection.
            item.VideoTypeIDs = _widgetVideoTypeRelationService.GetVideoTypesByWidgetID(item.ID).ToArray();
        }
        protected override void RemoveRelation(VideoTypeWidget item)
        {
            // Removes all type rows whose WidgetId is this widget's ID.
            _widgetVideoTypeRelationService.Remove(m => m.WidgetId == item.ID);
        }

        public override object Display(WidgetDisplayContext widgetDisplayContext)
        {
            var widget = widgetDisplayContext.Widget as VideoTypeWidget;
            var cultureId = ApplicationContext.Current().CurrentCulture.CultureID;
            // With no saved types the array is empty, so the query returns no types.
            var typeIds = widget.VideoTypeIDs ?? new int[0];
            // Both conditions must hold, so a chosen ID whose row belongs to another culture is
            // left out. With orders 3 and null (ID 2), the second type comes first, because its
            // key is 2.
            return new VideoTypeWidgetViewModel
            {
                Widget = widget,
                VideoTypes = _videoTypeService.Get(m => m.CultureID == cultureId && typeIds.Contains(m.ID)).OrderBy(m => m.DisplayOrder ?? m.ID).ToList()
            };
        }
    }
}
