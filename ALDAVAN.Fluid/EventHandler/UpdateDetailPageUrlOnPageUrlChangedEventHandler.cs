/*
 * When a page's URL changes, rewrites stored detail-page URLs in fluid content list widget data
 * from the old URL to the page's new one.
 */
using ALDAVAN.Event;
using ALDAVAN.Fluid.Service;
using ALDAVAN.Page;

namespace ALDAVAN.Fluid.EventHandler
{
    public class UpdateDetailPageUrlOnPageUrlChangedEventHandler : IEventHandler
    {
        private readonly IFluidContentListWidgetDataService _fluidContentListWidgetDataService;

        public UpdateDetailPageUrlOnPageUrlChangedEventHandler(IFluidContentListWidgetDataService fluidContentListWidgetDataService)
        {
            _fluidContentListWidgetDataService = fluidContentListWidgetDataService;
        }

        public void Handle(object entity, EventArg e)
        {
            var page = entity as PageEntity;
            // The old URL comes from the event data through ToString; events without data, or for
            // entities that are not pages, are ignored.
            if (page != null && e.Data != null)
            {
                var oldUrl = e.Data.ToString();
                var newUrl = page.Url;
                _fluidContentListWidgetDataService.UpdateDetailPageUrl(oldUrl, newUrl);
            }
        }
    }
}
