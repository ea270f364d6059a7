/*
 * Registers the Fluid plug-in's permissions and services with the container when the host loads
 * the plug-in. Content services are transient. The template parser, renderer and view engines are
 * singletons, so compiled templates outlive a single request. The Liquid template view engine is
 * added to MVC's view engines, Razor gets a theme-aware location expander, and three event
 * handlers are tied to widget and page events by event name.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using ALDAVAN.Event;
using ALDAVAN.Fluid.EventHandler;
using ALDAVAN.Fluid.FluidEngine;
using ALDAVAN.Fluid.Service;
using ALDAVAN.Fluid.ViewEngine;

namespace ALDAVAN.Fluid
{
    /// <summary>
    /// The Fluid plug-in: Liquid content (groups, types, templates, values), widget templates, the
    /// Liquid view engine for theme views and theme locations for Razor views.
    /// </summary>
    public class FluidPlug : PluginBase
    {
        public override IEnumerable<string> RegistPermission()
        {
            return new[] { "ContentType_View", "ContentType_Manage", "ContentTemplate_View", "ContentTemplate_Manage" };
        }

        public override void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddTransient<IContentGroupService, ContentGroupService>();
            services.AddTransient<IContentTypeService, ContentTypeService>();
            services.AddTransient<IContentTemplateService, ContentTemplateService>();
            services.AddTransient<IContentValueService, ContentValueService>();
            services.AddTransient<IFluidContentListWidgetDataService, FluidContentListWidgetDataService>();
            services.AddTransient<IWidgetFluidTemplateService, WidgetFluidTemplateService>();
            services.AddTransient<ExtendableWidgetService>();

            // There is one parser for the whole application, so FluidTemplateViewEngine, also a
            // singleton, can hold it and every request sees the same kept templates.
            services.AddSingleton<IFluidTemplateParser, FluidTemplateParser>();
            services.AddScoped<IThemeViewLocationFormatService, ThemeViewLocationFormatService>();
            services.AddSingleton<IFluidRendering, FluidRendering>();
            services.AddSingleton<IFluidViewEngine, FluidViewEngine>();
            services.AddSingleton<FluidTemplateViewEngine>();
            services.Configure<ViewEngineOptions>(configuration.GetSection("ViewEngineOptions"));
            services.AddTransient<IConfigureOptions<FluidViewEngineOptions>, FluidViewEngineOptionsSetup>();
            services.AddTransient<IConfigureOptions<MvcViewOptions>, FluidMvcViewOptionsSetup>();
            // The options delegate receives the FluidTemplateViewEngine singleton from the
            // container, so the engine MVC asks for views is the same instance registered above.
            services.AddOptions<MvcViewOptions>().Configure<FluidTemplateViewEngine>((options, engine) => options.ViewEngines.Add(engine));
            services.Configure<RazorViewEngineOptions>(options => options.ViewLocationExpanders.Add(new ThemeViewLocationExpander()));

            // The same audit-trail handler serves both the updating and the updated widget events.
            services.RegistEvent<ExtendableWidgetAuditTrailEventHandler>("ALDAVAN.Events.OnWidgetUpdating");
            services.RegistEvent<ExtendableWidgetAuditTrailEventHandler>("ALDAVAN.Events.OnWidgetUpdated");
            services.RegistEvent<UpdateDetailPageUrlOnPageUrlChangedEventHandler>("ALDAVAN.Events.OnPageUrlChanged");
        }
    }
}
