// Stand-in for the CMS host's application context, host options, plug-in base, themes and events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Easy;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ALDAVAN.MultiLanguage;

namespace ALDAVAN
{
    /// <summary>
    /// The request's context. The current culture is the one named by the "culture" route value
    /// (URL code or culture code), else the first active culture.
    /// </summary>
    public class CMSApplicationContext : IApplicationContext
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IServiceProvider _serviceProvider;
        private Culture _currentCulture;

        public CMSApplicationContext(IHttpContextAccessor httpContextAccessor, IConfiguration configuration, IServiceProvider serviceProvider)
        {
            _httpContextAccessor = httpContextAccessor;
            _serviceProvider = serviceProvider;
            CultureSetting = configuration.GetSection("Culture").Get<CultureSetting>() ?? new CultureSetting();
        }

        public CultureSetting CultureSetting { get; }
        public Page.PageEntity CurrentPage { get; set; }

        private string ViewType => _httpContextAccessor.HttpContext?.Request.Query["ViewType"].ToString();
        public bool IsDesignMode => string.Equals(ViewType, "design", StringComparison.OrdinalIgnoreCase);
        public bool IsPreViewMode => string.Equals(ViewType, "preview", StringComparison.OrdinalIgnoreCase);

        public Culture CurrentCulture
        {
            get
            {
                if (_currentCulture == null)
                {
                    var cultures = _serviceProvider.GetRequiredService<ICultureService>().GetActiveCulture().OrderBy(m => m.CultureID).ToList();
                    var code = _httpContextAccessor.HttpContext?.GetRouteValue("culture")?.ToString();
                    _currentCulture = cultures.FirstOrDefault(m => code != null && (string.Equals(m.UrlCode, code, StringComparison.OrdinalIgnoreCase) || string.Equals(m.CultureCode, code, StringComparison.OrdinalIgnoreCase)))
                        ?? cultures.FirstOrDefault();
                }
                return _currentCulture;
            }
            set => _currentCulture = value;
        }
    }

    public interface IApplicationContextAccessor
    {
        CMSApplicationContext Current { get; }
    }

    public class ApplicationContextAccessor : IApplicationContextAccessor
    {
        public ApplicationContextAccessor(CMSApplicationContext current) => Current = current;
        public CMSApplicationContext Current { get; }
    }

    /// <summary>Origin and host of the current request; the setting Host:Origin outside a request.</summary>
    public interface IHostOptionProvider
    {
        string GetOrigin();
        string GetHost();
        Uri ToAbsoluteUri(string path);
        Uri ToAbsoluteUri(string host, string path);
    }

    public class HostOptionProvider : IHostOptionProvider
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IConfiguration _configuration;
        public HostOptionProvider(IHttpContextAccessor httpContextAccessor, IConfiguration configuration)
        {
            _httpContextAccessor = httpContextAccessor;
            _configuration = configuration;
        }

        public string GetOrigin()
        {
            var request = _httpContextAccessor.HttpContext?.Request;
            return request == null ? (_configuration["Host:Origin"] ?? "http://localhost") : $"{request.Scheme}://{request.Host}";
        }

        public string GetHost() => new Uri(GetOrigin()).Host;

        public Uri ToAbsoluteUri(string path) => new Uri(new Uri(GetOrigin()), Easy.Helper.Url.ToAbsolutePath(path));

        public Uri ToAbsoluteUri(string host, string path) => new Uri(new Uri($"{new Uri(GetOrigin()).Scheme}://{host}"), Easy.Helper.Url.ToAbsolutePath(path));
    }

    /// <summary>A plug-in: its services, its permissions and its folder.</summary>
    public abstract class PluginBase
    {
        /// <summary>Folder that holds one sub-folder per plug-in (setting Plugins:Path).</summary>
        public static string RootPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Plugins");

        public static string GetPath<T>() where T : PluginBase
            => Path.Combine(RootPath, typeof(T).Assembly.GetName().Name);

        public virtual void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
        }

        public virtual IEnumerable<string> RegistPermission() => Enumerable.Empty<string>();
    }
}

namespace ALDAVAN.Theme
{
    public class ThemeEntity
    {
        public string ID { get; set; }
    }

    public interface IThemeService
    {
        ThemeEntity GetCurrentTheme();
    }

    /// <summary>The current theme is the setting Theme:Current, "Default" when unset.</summary>
    public class ThemeService : IThemeService
    {
        private readonly IConfiguration _configuration;
        public ThemeService(IConfiguration configuration) => _configuration = configuration;
        public ThemeEntity GetCurrentTheme() => new ThemeEntity { ID = _configuration["Theme:Current"] ?? "Default" };
    }
}

namespace ALDAVAN.Event
{
    public class EventArg
    {
        public string Name { get; set; }
        public object Data { get; set; }
    }

    public interface IEventHandler
    {
        void Handle(object entity, EventArg e);
    }

    public interface IEventManager
    {
        void Trigger(string eventName, object entity, object data = null);
    }

    /// <summary>Handler types by event name, in registration order.</summary>
    public class EventRegistry
    {
        public Dictionary<string, List<Type>> Handlers { get; } = new Dictionary<string, List<Type>>();
    }

    /// <summary>Runs each handler registered for the event, resolved from the request's services.</summary>
    public class EventManager : IEventManager
    {
        private readonly EventRegistry _registry;
        private readonly IServiceProvider _serviceProvider;
        public EventManager(EventRegistry registry, IServiceProvider serviceProvider)
        {
            _registry = registry;
            _serviceProvider = serviceProvider;
        }

        public void Trigger(string eventName, object entity, object data = null)
        {
            if (!_registry.Handlers.TryGetValue(eventName, out var handlers))
            {
                return;
            }
            foreach (var type in handlers)
            {
                ((IEventHandler)_serviceProvider.GetRequiredService(type)).Handle(entity, new EventArg { Name = eventName, Data = data });
            }
        }
    }

    public static class EventServiceCollectionExtend
    {
        private static EventRegistry GetRegistry(IServiceCollection services)
        {
            var registry = services.FirstOrDefault(m => m.ServiceType == typeof(EventRegistry))?.ImplementationInstance as EventRegistry;
            if (registry == null)
            {
                registry = new EventRegistry();
                services.AddSingleton(registry);
            }
            return registry;
        }

        public static IServiceCollection RegistEvent<THandler>(this IServiceCollection services, string eventName) where THandler : class, IEventHandler
        {
            var registry = GetRegistry(services);
            if (!registry.Handlers.TryGetValue(eventName, out var handlers))
            {
                registry.Handlers[eventName] = handlers = new List<Type>();
            }
            handlers.Add(typeof(THandler));
            if (!services.Any(m => m.ServiceType == typeof(THandler)))
            {
                services.AddScoped<THandler>();
            }
            return services;
        }
    }
}
