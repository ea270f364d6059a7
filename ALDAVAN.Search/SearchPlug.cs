/*
 * Registers the Search plug-in's services, its crawl pipeline and the event handlers when the host
 * loads it. The search service and the crawl queue are singletons, so every request and the
 * background worker share one queue and one search service instance.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ALDAVAN.Event;
using ALDAVAN.Search.Events;
using ALDAVAN.Search.Service;

namespace ALDAVAN.Search
{
    /// <summary>
    /// The Search plug-in: Lucene index and search, the event handlers that keep the index current,
    /// the crawl queue with its background worker, and the permission Search_Manage.
    /// </summary>
    public class SearchPlug : PluginBase
    {
        public override void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddSingleton<IAnalyzerManger, AnalyzerManager>();
            services.AddSingleton<ISearchService, SearchService>();
            services.AddScoped<IWebPageConverter, WebPageConverter>();
            services.AddScoped<IOpenSearchService, OpenSearchService>();
            services.AddSingleton<ICrawlQueue, CrawlQueue>();
            // The crawler is a typed HTTP client: each time it is resolved, the container builds
            // it with an HttpClient from the client factory.
            services.AddHttpClient<ICrawler, Crawler>();
            services.AddHostedService<CrawlWorker>();

            // Each handler is tied to its event by the event's name string, which must match the
            // name the event is raised under.
            services.RegistEvent<IndexOnPagePublishedEventHandler>("ALDAVAN.Events.OnPagePublished");
            services.RegistEvent<RemoveIndexOnPageDeletedEventHandler>("ALDAVAN.Events.OnPageDeleted");
            services.RegistEvent<UpdatePageUrlOnPageUrlChangedEventHandler>("ALDAVAN.Events.OnPageUrlChanged");
            services.RegistEvent<IndexOnArticleSavedEventHandler>("ALDAVAN.Events.OnArticleSaved");
            services.RegistEvent<RemoveIndexOnArticleDeletedEventHandler>("ALDAVAN.Events.OnArticleDeleted");
            services.RegistEvent<IndexOnProductSavedEventHandler>("ALDAVAN.Events.OnProductSaved");
            services.RegistEvent<RemoveIndexOnProductDeletedEventHandler>("ALDAVAN.Events.OnProductDeleted");
        }

        public override IEnumerable<string> RegistPermission()
        {
            yield return "Search_Manage";
        }
    }
}
