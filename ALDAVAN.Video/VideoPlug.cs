/*
 * Sets up the video plug-in. It yields the plug-in's permission names and registers its services,
 * query providers and block URL service in the container, each with one instance per request
 * scope. It also subscribes a handler to the page URL change event.
 */
using System.Collections.Generic;
using ALDAVAN.Event;
using ALDAVAN.IntegratedQuery;
using ALDAVAN.Sitemap.Service;
using ALDAVAN.Video.EventHandler;
using ALDAVAN.Video.QueryProviders;
using ALDAVAN.Video.Service;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace ALDAVAN.Video
{
    public class VideoPlug : PluginBase
    {
        public override IEnumerable<string> RegistPermission()
        {
            yield return "Video_View";
            yield return "Video_Manage";
            yield return "Video_Publish";
            yield return "VideoType_View";
            yield return "VideoType_Manage";
        }

        public override void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            // AddScoped gives one instance per scope, shared by everything resolved within that
            // scope.
            services.AddScoped<IVideoService, VideoService>();
            services.AddScoped<IVideoTypeService, VideoTypeService>();
            services.AddScoped<IVideoGalleryService, VideoGalleryService>();
            services.AddScoped<IVideoTypeRelationService, VideoTypeRelationService>();
            services.AddScoped<IWidgetVideoTypeRelationService, WidgetVideoTypeRelationService>();
            services.AddScoped<IVideoApiService, VideoApiService>();
            services.AddScoped<IVideoTypeApiService, VideoTypeApiService>();
            services.AddScoped<IVideoUrlService, VideoUrlService>();
            services.AddScoped<IVideoListWidgetDataService, VideoListWidgetDataService>();
            services.AddScoped<IVideoTopWidgetDataService, VideoTopWidgetDataService>();
            services.AddScoped<IVideoGalleryWidgetDataService, VideoGalleryWidgetDataService>();
            services.AddScoped<IBlockUrlService, VideoBlockUrlService>();
            // Registering the same contract more than once does not replace earlier entries.
            // Resolving IEnumerable<IIntegratedQueryProvider> yields all three providers, while a
            // single resolve yields the last one registered.
            services.AddScoped<IIntegratedQueryProvider, VideoQueryProvider>();
            services.AddScoped<IIntegratedQueryProvider, VideoTypeQueryProvider>();
            services.AddScoped<IIntegratedQueryProvider, VideoGalleryQueryProvider>();
            // The event is matched by this string, so it has to be spelled exactly as the code
            // that raises the event spells it.
            services.RegistEvent<UpdateDetailPageUrlOnPageUrlChangedEventHandler>("ALDAVAN.Events.OnPageUrlChanged");
        }
    }
}
