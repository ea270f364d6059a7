using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using System;
using System.Collections.Generic;
using System.Linq;
using Easy;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.FileProviders;
using System.IO;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Razor.TagHelpers;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json.Linq;
using ALDAVAN.Fluid.Models;
using Microsoft.Extensions.DependencyInjection;
using ALDAVAN.Fluid.FluidEngine;
using ALDAVAN.Fluid.ViewModel;
using Easy.RepositoryPattern;
using Easy.Extend;
using System.Dynamic;
using Microsoft.Extensions.Options;

namespace ALDAVAN.Fluid.ViewEngine
{
    /// <summary>
    /// Resolves .liquid views in theme folders via IThemeViewLocationFormatService.
    /// </summary>
    public class FluidViewEngine : IFluidViewEngine
    {
       
        
        private IFluidRendering _fluidRendering;
        private readonly IWebHostEnvironment _hostingEnvironment;
        public static readonly string ViewExtension = ".liquid";
        private const string ControllerKey = "controller";
        /// <summary>
        /// The area name is read from the "module" route value.
        /// </summary>
        private const string AreaKey = "module";

        FluidViewEngineOptions _options;

        public FluidViewEngine(IFluidRendering fluidRendering, IOptions<FluidViewEngineOptions> optionsAccessor, IWebHostEnvironment hostingEnvironment)
        {
            _options = optionsAccessor.Value;
            _fluidRendering = fluidRendering;
            _hostingEnvironment = hostingEnvironment;
        }


        /// <summary>
        /// Tries the theme location formats in order, and the first existing file wins. For
        /// example, theme "T", view "Index", controller "Page" and area "Blog" give
        /// "/wwwroot/themes/T/Views/Blog/Page/Index.liquid" for the area format.
        /// </summary>
        public ViewEngineResult FindView(ActionContext context, string viewName, bool isMainPage)
        {
            var controllerName = this.GetNormalizedRouteValue(context, ControllerKey);
            var areaName = this.GetNormalizedRouteValue(context, AreaKey);
            var formatService = context.HttpContext.RequestServices.GetService<IThemeViewLocationFormatService>();
            var locations = formatService.GetViewLocationFormats(FluidViewEngine.ViewExtension);
            var fileProvider = _options.FileProvider ?? _hostingEnvironment.ContentRootFileProvider;
            var searchedLocations = new List<string>();
            foreach (string location in locations)
            {
                // Formats that need {2} are skipped when there is no area, which would otherwise
                // give a path with an empty segment.
                if (areaName.IsNullOrWhiteSpace() && location.IndexOf("{2}") >= 0)//do not find when is areas view
                {
                    continue;
                }
                string path = String.Format(location, viewName, controllerName, areaName);

                var fileInfo = fileProvider.GetFileInfo(path);
                if (fileInfo.Exists)
                {
                    return ViewEngineResult.Found("Default", new FluidView(path, _fluidRendering));
                }
                else
                {
                    // Paths that were tried are collected so that the not-found result can list
                    // them.
                    searchedLocations.Add(path);
                }
            }
            return ViewEngineResult.NotFound(viewName, searchedLocations);

        }

        /// <summary>
        /// Claims a path ending in .liquid, app-relative ("~" or "/") or relative to the executing
        /// view, and leaves any other path, such as "~/Views/Page/Index.cshtml", to the other
        /// engines. It does not check whether the file exists.
        /// </summary>
        public ViewEngineResult GetView(string executingFilePath, string viewPath, bool isMainPage)
        {
            var absolutePath = this.GetAbsolutePath(executingFilePath, viewPath);
            if (IsRelativePath(viewPath))
            {
                return ViewEngineResult.Found("Default", new FluidView(absolutePath, _fluidRendering));
            }
            return ViewEngineResult.NotFound(absolutePath, Enumerable.Empty<string>());
        }
        public string GetAbsolutePath(string executingFilePath, string pagePath)
        {
            if (string.IsNullOrEmpty(pagePath))
            {
                // Path is not valid; no change required.
                return pagePath;
            }

            if (IsApplicationRelativePath(pagePath))
            {
                // An absolute path already; no change required.
                return pagePath.Replace("~/", "");
            }

            if (!IsRelativePath(pagePath))
            {
                // A page like "page.cshtml" is relative, but is not treated as relative
                // as it doesn't start with "~/" or "/". Early exit because a path like "page2.cshtml"
                // could be incorrectly treated as an app relative path by code that assumes the
                // path has been validated by the below code path.
                return pagePath;
            }

            if (string.IsNullOrEmpty(executingFilePath))
            {
                // Given we don't know a parent path we can't resolve the path so just return a path with the / in the
                // right place. This might be an invalid path, however this was the existing behavior.
                return "/" + pagePath;
            }

            // With "/Views/Page/Index.liquid" and "_Part.liquid" this gives
            // "/Views/Page/_Part.liquid". With no '/', index is -1 and pagePath is returned alone.
            var index = executingFilePath.LastIndexOf('/');

            return executingFilePath.Substring(0, index + 1) + pagePath;
        }


        /// <summary>
        /// Requires a non-empty name, because it reads the first character.
        /// </summary>
        private static bool IsApplicationRelativePath(string name)
        {
            return name[0] == '~' || name[0] == '/';
        }

        /// <summary>
        /// True only when the extension is .liquid, compared ignoring case.
        /// </summary>
        private static bool IsRelativePath(string name)
        {
            var extension = Path.GetExtension(name.AsSpan());
            return extension.Equals(ViewExtension.AsSpan(), StringComparison.OrdinalIgnoreCase);
        }

        public string GetNormalizedRouteValue(ActionContext context, string key)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // Using string comparison for OrdinalIgnoreCase
            if (!context.RouteData.Values.TryGetValue(key, out var routeValue))
            {
                return null;
            }

            // A route value "page" with a descriptor value "Page" returns "Page". A value that
            // differs beyond case is returned as it came in.
            var actionDescriptor = context.ActionDescriptor;
            string normalizedValue = null;
            if (actionDescriptor.RouteValues.TryGetValue(key, out var value)
                && !string.IsNullOrEmpty(value))
            {
                normalizedValue = value;
            }

            var stringRouteValue = routeValue?.ToString();
            if (string.Equals(normalizedValue, stringRouteValue, StringComparison.OrdinalIgnoreCase))
            {
                // Match the case of the normalized value if both values are an OrdinalIgnoreCase match.
                return normalizedValue;
            }
            else
            {
                return stringRouteValue;
            }
        }
    }
}
