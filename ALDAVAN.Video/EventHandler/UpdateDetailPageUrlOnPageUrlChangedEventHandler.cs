/*
 * Handles an event raised for a page. When the entity is a PageEntity and the event carries data,
 * that data is taken as the page's previous URL. The list, gallery and top widget data services
 * are each told to replace that URL with the page's current Url. Any other entity, or a null
 * payload, is ignored.
 */
using System;
using ALDAVAN.Event;
using ALDAVAN.Page;
using ALDAVAN.Video.Models;
using ALDAVAN.Video.Service;

namespace ALDAVAN.Video.EventHandler
{
    public sealed class UpdateDetailPageUrlOnPageUrlChangedEventHandler : IEventHandler
    {
        readonly IVideoListWidgetDataService _videoListWidgetDataService;
        readonly IVideoGalleryWidgetDataService _videoGalleryWidgetDataService;
        readonly IVideoTopWidgetDataService _videoTopWidgetDataService;


        public UpdateDetailPageUrlOnPageUrlChangedEventHandler(
            IVideoListWidgetDataService videoListWidgetDataService,
            IVideoGalleryWidgetDataService videoGalleryWidgetDataService,
            IVideoTopWidgetDataService videoTopWidgetDataService)
        {
            _videoListWidgetDataService = videoListWidgetDataService;
            _videoGalleryWidgetDataService = videoGalleryWidgetDataService;
            _videoTopWidgetDataService = videoTopWidgetDataService;
        }
        public void Handle(object entity, EventArg e)
        {
            var page = entity as PageEntity;
            if (page != null && e.Data != null)
            {
                // The old URL arrives as event data and is read through ToString, while page.Url
                // supplies the new value.
                var oldUrl = e.Data.ToString();
                _videoListWidgetDataService.UpdateDetailPageUrl(oldUrl, page.Url);
                _videoGalleryWidgetDataService.UpdateDetailPageUrl(oldUrl, page.Url);
                _videoTopWidgetDataService.UpdateDetailPageUrl(oldUrl, page.Url);
            }
        }
    }
}
