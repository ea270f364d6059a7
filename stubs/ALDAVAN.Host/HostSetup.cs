// Stand-in for the CMS host's start: registers the host services and the plug-ins, creates the
// SQLite schema and the first culture, signs in the admin token and maps the routes.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALDAVAN.Event;
using ALDAVAN.MultiLanguage;
using ALDAVAN.Page;
using ALDAVAN.Theme;
using ALDAVAN.Widget;
using Easy;
using Easy.Cache;
using Easy.Mvc.Authorize;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace ALDAVAN
{
    public static class CMSHostExtend
    {
        public static IMvcBuilder AddCMSHost(this IServiceCollection services, IConfiguration configuration, IEnumerable<PluginBase> plugins)
        {
            services.AddHttpContextAccessor();
            services.AddMemoryCache();
            services.AddDbContext<CMSDbContext>((provider, options) => options.UseSqlite(provider.GetRequiredService<IConfiguration>().GetConnectionString("DefaultConnection")));
            services.AddScoped<DbContext>(provider => provider.GetRequiredService<CMSDbContext>());
            services.AddScoped<CMSApplicationContext>();
            services.AddScoped<IApplicationContext>(provider => provider.GetRequiredService<CMSApplicationContext>());
            services.AddScoped<IApplicationContextAccessor, ApplicationContextAccessor>();
            services.AddSingleton<ILocalize, Localize>();
            services.AddSingleton<IHostOptionProvider, HostOptionProvider>();
            services.AddSingleton<IThemeService, ThemeService>();
            services.AddSingleton(typeof(ICacheManager<>), typeof(CacheManager<>));
            services.AddSingleton<ISignals, Signals>();
            services.AddScoped<IAuthorizer, Authorizer>();
            services.AddSingleton(new EventRegistry());
            services.AddScoped<IEventManager, EventManager>();
            services.AddScoped<ICultureService, CultureService>();
            services.AddScoped<IPageService, PageService>();
            services.AddScoped<IWidgetBasePartService, WidgetBasePartService>();
            services.AddScoped<IWidgetActivator, WidgetActivator>();
            services.AddVideoHostParts();
            services.AddScoped<Easy.AuditTrail.IAuditTrailService, Easy.AuditTrail.AuditTrailService>();
            services.AddArticleAndProduct();
            var permissions = new PermissionRegistry();
            permissions.Permissions.Add("Page_Manage");
            services.AddSingleton(permissions);
            var mvc = services.AddControllersWithViews().AddNewtonsoftJson();
            mvc.AddApplicationPart(typeof(CMSHostExtend).Assembly);
            foreach (var plugin in plugins)
            {
                mvc.AddApplicationPart(plugin.GetType().Assembly);
                plugin.ConfigureServices(services, configuration);
                permissions.Permissions.UnionWith(plugin.RegistPermission());
            }
            return mvc;
        }

        public static void UseCMSHost(this WebApplication app)
        {
            ServiceLocator.RootProvider = app.Services;
            PluginBase.RootPath = Path.GetFullPath(app.Configuration["Plugins:Path"] ?? PluginBase.RootPath);
            using (var scope = app.Services.CreateScope())
            {
                var dbContext = scope.ServiceProvider.GetRequiredService<CMSDbContext>();
                dbContext.Database.EnsureCreated();
                if (!dbContext.Culture.Any())
                {
                    dbContext.Culture.Add(new Culture { CultureCode = "en-US", UrlCode = "en", Title = "English" });
                    dbContext.SaveChanges();
                }
            }
            app.UseStaticFiles();
            app.UseRouting();
            app.UseMiddleware<AdminTokenSignInMiddleware>();
            app.MapControllers();
            app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
            app.MapFallbackToController("{**path}", "Index", "Page");
        }
    }
}
