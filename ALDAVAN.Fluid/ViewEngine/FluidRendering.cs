/*
 * Renders a .liquid view to a string for FluidView. RenderAsync loads the template through
 * ParseLiquidFile, which parses it with the template parser and caches the result in memory per
 * path. It then builds a JSON model from the view context and passes the template and model to
 * FluidTemplateExtend.RenderAsync along with the request's service provider. The file provider
 * comes from FluidViewEngineOptions and falls back to the content root. Load and parse failures
 * are returned as the rendered text instead of being thrown.
 */
using Easy.RepositoryPattern;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Threading.Tasks;
using ALDAVAN.Fluid.FluidEngine;
using ALDAVAN.Fluid.Models;
using ALDAVAN.Fluid.ViewModel;

namespace ALDAVAN.Fluid.ViewEngine
{
    public class FluidRendering : IFluidRendering
    {
        private readonly IMemoryCache _memoryCache;
        private readonly IWebHostEnvironment _hostingEnvironment;
        private readonly IFluidTemplateParser _fluidTemplateParser;
        private readonly IHttpContextAccessor _httpContextAccessor;
        FluidViewEngineOptions _options;

        public FluidRendering(IMemoryCache memoryCache, IOptions<FluidViewEngineOptions> optionsAccessor, IWebHostEnvironment hostingEnvironment, IFluidTemplateParser fluidTemplateParser, IHttpContextAccessor httpContextAccessor)
        {
            _memoryCache = memoryCache;
            _hostingEnvironment = hostingEnvironment;
            _options = optionsAccessor.Value;
            _fluidTemplateParser = fluidTemplateParser;
            _httpContextAccessor = httpContextAccessor;
        }

        public async Task<string> RenderAsync(string path, Microsoft.AspNetCore.Mvc.Rendering.ViewContext viewContext)
        {
            var fileProvider = _options.FileProvider ?? _hostingEnvironment.ContentRootFileProvider;
            global::Fluid.IFluidTemplate template;
            try
            {
                template = ParseLiquidFile(path, fileProvider);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            // The first model property whose type is Pagination or derives from it, and whose
            // value is not null, supplies the paging data; Paginate also receives the route data.
            // If no such property exists, Pagin stays null.
            Paginate pagin = null;
            if (viewContext.ViewData.Model != null)
            {
                var properties = viewContext.ViewData.Model.GetType().GetProperties();
                var paginationType = typeof(Pagination);
                foreach (var property in properties)
                {
                    if (paginationType.IsAssignableFrom(property.PropertyType))
                    {
                        var pagination = property.GetValue(viewContext.ViewData.Model) as Pagination;
                        if (pagination != null)
                        {
                            pagin = new Paginate(viewContext.RouteData)
                            {
                                PageIndex = pagination.PageIndex,
                                PageSize = pagination.PageSize,
                                RecordCount = pagination.RecordCount
                            };
                            break;
                        }
                    }
                }
            }

            // The view model is converted to a JObject so the template sees plain JSON data.
            // Json.NET therefore has to be able to serialize the model, the view data and the
            // converted context parts.
            var model = new JObjectAccessor(JObject.FromObject(new ViewEngineViewModel
            {
                Model = viewContext.ViewData.Model,
                ViewContext = ActionContextExtend.GetViewContext(viewContext),
                ViewData = viewContext.ViewData,
                ModelState = ActionContextExtend.GetModelState(viewContext),
                TempData = ActionContextExtend.GetTempData(viewContext),
                Pagin = pagin
            }));
            // The request's RequestServices is passed so that rendering can resolve services for
            // the current request. This requires a current HttpContext at this point.
            return await FluidTemplateExtend.RenderAsync(template, model, _httpContextAccessor.HttpContext.RequestServices);
        }

        /// <summary>
        /// Cache entries are keyed by path alone. Each entry expires after an hour without use, and
        /// also when the file provider's change token for that path fires, so an edited file is
        /// parsed again on its next use.
        /// </summary>
        public global::Fluid.IFluidTemplate ParseLiquidFile(string path, IFileProvider fileProvider)
        {
            return _memoryCache.GetOrCreate<global::Fluid.IFluidTemplate>(path, viewEntry =>
            {
                viewEntry.SlidingExpiration = TimeSpan.FromHours(1);
                var fileInfo = fileProvider.GetFileInfo(path);
                viewEntry.ExpirationTokens.Add(fileProvider.Watch(path));
                using (var stream = fileInfo.CreateReadStream())
                {
                    using (var reader = new StreamReader(stream))
                    {
                        global::Fluid.IFluidTemplate template;
                        string error;
                        if (_fluidTemplateParser.TryParse(reader.ReadToEnd(), out template, out error))
                        {
                            return template;
                        }
                        // Throwing from the factory means GetOrCreate stores nothing for this
                        // path, so the next request parses the file again.
                        throw new Exception(error);
                    }
                }
            });
        }
    }
}
