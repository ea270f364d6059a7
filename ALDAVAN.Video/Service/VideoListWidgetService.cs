/*
 * Loads, saves and renders the video list widget. The relation overrides keep the widget's
 * VideoTypeIDs in the widget–type relation table through IWidgetVideoTypeRelationService, read
 * them back, and delete them. Display turns those IDs into a query over IVideoService, filtered
 * and sorted, paged when the widget asks for it, and wraps the result in VideoListWidgetViewModel.
 */
using System.Linq;
using Easy;
using Easy.Constant;
using Easy.RepositoryPattern;
using ALDAVAN.Video.Models;
using ALDAVAN.Video.ViewModel;
using ALDAVAN.Widget;

namespace ALDAVAN.Video.Service
{
    /// <summary>
    /// Published videos of the widget's types in the current culture, newest first; with IsPageable,
    /// PageSize of them (20 when unset) on the page that the query value "p" names.
    /// </summary>
    public class VideoListWidgetService : WidgetService<VideoListWidget>
    {
        private readonly IVideoService _videoService;
        private readonly IWidgetVideoTypeRelationService _widgetVideoTypeRelationService;
        public VideoListWidgetService(IWidgetBasePartService widgetService, IVideoService videoService,
            IApplicationContext applicationContext, CMSDbContext dbContext, IWidgetVideoTypeRelationService widgetVideoTypeRelationService)
            : base(widgetService, applicationContext, dbContext)
        {
            _videoService = videoService;
            _widgetVideoTypeRelationService = widgetVideoTypeRelationService;
        }
        protected override void SaveRelation(VideoListWidget item)
        {
            // Replaces every stored type of this widget with item.VideoTypeIDs. A null or empty
            // array leaves the widget with no types.
            _widgetVideoTypeRelationService.SaveRelation(item.ID, item.VideoTypeIDs);
        }
        protected override void FulfillRelation(VideoListWidget item)
        {
            // Refills VideoTypeIDs from the relation rows of this widget ID, so Display sees the
            // saved selection.
            item.VideoTypeIDs = _widgetVideoTypeRelationService.GetVideoTypesByWidgetID(item.ID).ToArray();
        }
        protected override void RemoveRelation(VideoListWidget item)
        {
            // Deletes every relation row whose WidgetId is this widget's ID.
            _widgetVideoTypeRelationService.Remove(m => m.WidgetId == item.ID);
        }

        public override object Display(WidgetDisplayContext widgetDisplayContext)
        {
            var widget = widgetDisplayContext.Widget as VideoListWidget;
            var cultureId = ApplicationContext.Current().CurrentCulture.CultureID;
            // With no saved types the array is empty, so the Any condition below matches no video
            // and the list comes out empty instead of failing.
            var typeIds = widget.VideoTypeIDs ?? new int[0];
            // A video matches when any one of its types is among typeIds. Among videos with the
            // same PublishDate, the higher ID comes first.
            var query = _videoService.Get()
                .Where(m => m.CultureID == cultureId && m.IsPublish && m.Status == (int)RecordStatus.Active && m.VideoTypes.Any(t => typeIds.Contains(t.ID)))
                .OrderByDescending(m => m.PublishDate).ThenByDescending(m => m.ID).AsQueryable();
            var model = new VideoListWidgetViewModel { Widget = widget };
            if (widget.IsPageable)
            {
                // A missing or non-numeric p leaves page at 0. Since p counts from 1, both p=0 and
                // p=1 give PageIndex 0, and p=3 gives PageIndex 2.
                int.TryParse(widgetDisplayContext.ActionContext.HttpContext.Request.Query["p"], out int page);
                // RecordCount counts the whole filtered set before Skip and Take narrow it.
                model.Pagination = new Pagination { PageIndex = page > 1 ? page - 1 : 0, PageSize = widget.PageSize ?? 20, RecordCount = query.Count() };
                // With PageSize 10 and p=3, this is Skip(20).Take(10), giving matches 21 to 30.
                query = query.Skip(model.Pagination.PageIndex * model.Pagination.PageSize).Take(model.Pagination.PageSize);
            }
            // Without paging, every matching video is loaded and Pagination stays null.
            model.Videos = query.ToList();
            return model;
        }
    }
}
