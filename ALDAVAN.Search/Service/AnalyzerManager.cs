using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Easy.Extend;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using ALDAVAN.Search.Service.Analyzers;

namespace ALDAVAN.Search.Service
{
    /// <summary>
    /// One analyzer (and index folder under Index_Data) per culture: SmartCn for zh-CN and zh-TW,
    /// the standard analyzer for en-US and any other culture.
    /// </summary>
    public class AnalyzerManager : IAnalyzerManger, IDisposable
    {
        private const string DefaultCulture = "en-US";
        private readonly ConcurrentDictionary<string, IAnalyzer> _analyzers = new ConcurrentDictionary<string, IAnalyzer>(StringComparer.OrdinalIgnoreCase);
        private readonly IHttpContextAccessor _httpContextAccessor;
        public AnalyzerManager(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// The analyzer of the current request's culture.
        /// </summary>
        public IAnalyzer Get()
        {
            var applicationContextAccessor = _httpContextAccessor.HttpContext?.RequestServices.GetService<IApplicationContextAccessor>();
            return Get(applicationContextAccessor?.Current.CurrentCulture?.CultureCode);
        }

        public IAnalyzer Get(string culture)
        {
            return _analyzers.GetOrAdd(culture.IsNullOrWhiteSpace() ? DefaultCulture : culture, Create);
        }

        /// <summary>
        /// Every culture that has an index folder, and those in use since the start.
        /// </summary>
        public IEnumerable<IAnalyzer> GetAll()
        {
            var indexFolder = new DirectoryInfo(Path.Combine(PluginBase.GetPath<SearchPlug>(), "Index_Data"));
            if (indexFolder.Exists)
            {
                foreach (var folder in indexFolder.GetDirectories())
                {
                    Get(folder.Name);
                }
            }
            return _analyzers.Values.ToList();
        }

        private static IAnalyzer Create(string culture)
        {
            switch (culture)
            {
                case "zh-CN": return new ChineseAnalyzer();
                case "zh-TW": return new TraditionalChineseAnalyzer();
                case DefaultCulture: return new EnglishAnalyzer();
                default: return new CultureAnalyzer(culture);
            }
        }

        public void Dispose()
        {
            foreach (var analyzer in _analyzers.Values)
            {
                analyzer.Dispose();
            }
        }
    }
}
