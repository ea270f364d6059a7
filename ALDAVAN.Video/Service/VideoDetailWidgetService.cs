/*
 * Renders the video detail widget and keeps a cached list of the pages that host it. Display reads
 * the post id from route data and loads the video. It rejects unpublished or inactive videos,
 * raises the view count, fills the previous and next links, and may redirect to a name-based URL.
 * With no id it shows, or redirects to, the latest published video in the current culture. Add,
 * Update and DeleteWidget drop the cached page list after the base operation, and that cache entry
 * also expires on the PageUrlChanged signal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Easy.Cache;
using Easy.Extend;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ALDAVAN.Extensions;
using ALDAVAN.Video.Models;
using ALDAVAN.Video.ViewModel;
using ALDAVAN.Widget;
using Easy;
using System.Linq.Expressions;

namespace ALDAVAN.Video.Service
{
    public class VideoDetailWidgetService : WidgetService<VideoDetailWidget>
    {
        /// <summary>
        /// This cache key is shared by GetRelatedPageUrls, which fills the entry, and
        /// DismissRelatedPageUrls, which clears it.
        /// </summary>
        const string VideoDetailWidgetRelatedPageUrls = nameof(VideoDetailWidgetRelatedPageUrls);
        private readonly IVideoService _videoService;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ICacheManager<VideoDetailWidgetService> _cacheManager;
        private readonly ISignals _signals;

        public VideoDetailWidgetService(IWidgetBasePartService widgetService, IVideoService videoService,
            IApplicationContext applicationContext, ICacheManager<VideoDetailWidgetService> cacheManager,
            CMSDbContext dbContext,IHttpContextAccessor contextAccessor,ISignals signals)
            : base(widgetService, applicationContext, dbContext)
        {
            _videoService = videoService;
            _cacheManager = cacheManager;
            _httpContextAccessor = contextAccessor;
            _signals = signals;
        }

        private void DismissRelatedPageUrls()
        {
            _cacheManager.Remove(VideoDetailWidgetRelatedPageUrls);
        }
        
        public override ErrorOr<VideoDetailWidget> Add(VideoDetailWidget item)
        {
            // The cache is cleared even when the base add returns an error; that only costs a
            // rebuild on the next read.
            var result = base.Add(item);
            DismissRelatedPageUrls();
            return result; 
        }

        public override ErrorOr<VideoDetailWidget> Update(VideoDetailWidget item)
        {
           var result = base.Update(item);
           DismissRelatedPageUrls();
           return result;
        }

        public override void DeleteWidget(string widgetId)
        {
            base.DeleteWidget(widgetId);
            DismissRelatedPageUrls();
        }

        public override WidgetBase GetDefault(WidgetBase widget)
        {
            return widget;
        }

        public override object Display(WidgetDisplayContext widgetDisplayContext)
        {
            var actionContext = widgetDisplayContext.ActionContext;
            var id = actionContext.RouteData.GetPost();
            VideoDetailViewModel model = new VideoDetailViewModel();
            if (id != 0)
            {
                // A video already held in route data is used first; only without one is it fetched
                // by id for the current culture.
                model.Current = actionContext.RouteData.GetVideo(id) ?? _videoService.GetByCulture(id);

                if (model.Current != null)
                {
                    // A video that is found but unpublished or not Actived is treated as missing:
                    // a not-found result is set and nothing is rendered.
                    if (!model.Current.IsPublish || model.Current.Status != (int)DataStatus.Actived)
                    {
                        actionContext.NotFoundResult();
                        return null;
                    }

                    // The count is raised before the redirect check, so a request that ends in a
                    // redirect has already been counted.
                    _videoService.IncreaseCount(model.Current);
                    model.Prev = _videoService.GetPrev(model.Current);
                    model.Next = _videoService.GetNext(model.Current);
                    // An id-only URL for a named video is redirected to the name form. With path
                    // /videos and Name "intro", the target is /videos/intro.html, sent with the
                    // flag true.
                    if (model.Current.Name.IsNotNullAndWhiteSpace()
                        && actionContext.RouteData.GetVideoUrl().IsNullOrWhiteSpace())
                    {
                        actionContext.RedirectTo(actionContext.RouteData.GetPath() + "/" + model.Current.Name + ".html", true);
                        return null;
                    }
                }
            }
            else
            {
                var first = _videoService.GetLatestPublished(ApplicationContext.Current().CurrentCulture.CultureID);

                // Design and preview modes render the latest video in place. Live mode redirects
                // to it instead, with flag false, using post-{ID} when it has no name, e.g.
                // /videos/post-42.html.
                if (first == null || ApplicationContext.Current().IsDesignMode || ApplicationContext.Current().IsPreViewMode)
                {
                    model.Current = first;
                }
                else
                {
                    actionContext.RedirectTo(actionContext.RouteData.GetPath() + "/" + (first.Name.IsNullOrWhiteSpace() ? $"post-{first.ID}" : first.Name) + ".html", false);
                    return null;
                }
            }

            if (model.Current == null)
            {
                actionContext.NotFoundResult();
                return null;
            }
            ApplicationContext.Current().CurrentPage.ConfigSEO(model.Current.Title, model.Current.MetaKeyWords, model.Current.MetaDescription);
            AddStructuredDataToPageHeader(model.Current);
            return model;
        }

        private void AddStructuredDataToPageHeader(VideoEntity video)
        {
           
        }

        private IEnumerable<string> GetImages(VideoEntity video)
        {
            yield return ToFullImageUrl(video.ImageUrl);
            yield return ToFullImageUrl(video.ImageThumbUrl);
        }

        private string ToFullImageUrl(string url)
        {
            if (url.IsNullOrEmpty() || url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return url;
            }

            return _httpContextAccessor.HttpContext.GetUrlWithHost(url);
        }

        public string[] GetRelatedPageUrls()
        {
            // On a cache miss, finds the widget-part rows whose ID belongs to this widget type and
            // takes their page IDs. It then returns those pages' distinct URLs with "~/" replaced
            // by "/", e.g. ~/videos becomes /videos.
            return _cacheManager.GetOrCreate(VideoDetailWidgetRelatedPageUrls, entry =>
           {
               entry.AddExpirationToken(_signals.When("PageUrlChanged"));
               var pages = WidgetBasePartService.Get(w => Get().Select(m => m.ID).Contains(w.ID)).Select(m => m.PageId).ToArray();
               return DbContext.Page.Where(p => pages.Contains(p.ID)).Select(m => m.Url.Replace("~/", "/")).Distinct().ToArray();
           });
        }
    }
}
