/*
 * Serves widget views whose names start with FluidView- by rendering a stored Liquid template
 * instead of a file view. FindView accepts any such name at once and returns a view holding the
 * shared parser; the template is looked up only when the view renders. Rendering first asks the
 * parser for the template kept under the view name. On a miss it loads the content template by the
 * ID in the name and has the parser compile and keep it.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ALDAVAN.Fluid.FluidEngine;
using ALDAVAN.Fluid.Models;
using ALDAVAN.Fluid.Service;
using ALDAVAN.Fluid.ViewModel;

namespace ALDAVAN.Fluid.ViewEngine
{
    /// <summary>
    /// Finds the views named "FluidView-{ID}" that widget parts give as PartialView: the content
    /// template of that ID as IFluidTemplateParser keeps it, compiled from the store when not kept yet.
    /// </summary>
    public class FluidTemplateViewEngine : IViewEngine
    {
        public const string ViewNamePrefix = "FluidView-";
        private readonly IFluidTemplateParser _fluidTemplateParser;

        public FluidTemplateViewEngine(IFluidTemplateParser fluidTemplateParser)
        {
            _fluidTemplateParser = fluidTemplateParser;
        }

        public ViewEngineResult FindView(ActionContext context, string viewName, bool isMainPage)
        {
            if (viewName != null && viewName.StartsWith(ViewNamePrefix))
            {
                // The name is accepted without checking that a template exists for it; a missing
                // one shows up only as empty output at render time.
                return ViewEngineResult.Found(viewName, new FluidTemplateView(viewName, _fluidTemplateParser));
            }
            return ViewEngineResult.NotFound(viewName, Enumerable.Empty<string>());
        }

        public ViewEngineResult GetView(string executingFilePath, string viewPath, bool isMainPage)
        {
            // Path lookups are never served here, so they fall through to the other view engines.
            return ViewEngineResult.NotFound(viewPath, Enumerable.Empty<string>());
        }

        private class FluidTemplateView : IView
        {
            private readonly IFluidTemplateParser _fluidTemplateParser;

            public FluidTemplateView(string path, IFluidTemplateParser fluidTemplateParser)
            {
                Path = path;
                _fluidTemplateParser = fluidTemplateParser;
            }

            public string Path { get; }

            /// <summary>
            /// The template sees the view's model as Model and the request as ViewContext
            /// (FluidContentWidgetViewModel). A missing template renders nothing.
            /// </summary>
            public async Task RenderAsync(Microsoft.AspNetCore.Mvc.Rendering.ViewContext context)
            {
                var services = context.HttpContext.RequestServices;
                var template = _fluidTemplateParser.GetFluidTemplate(Path);
                int id;
                if (template == null && int.TryParse(Path.Substring(ViewNamePrefix.Length), out id))
                {
                    // The content template service comes from the request's services, since the
                    // engine and the parser are singletons.
                    var contentTemplate = services.GetRequiredService<IContentTemplateService>().Get(id);
                    if (contentTemplate != null)
                    {
                        // The factory ignores its key and returns the loaded source, so the next
                        // render of the same name finds the template in the parser without a store
                        // read.
                        template = _fluidTemplateParser.UpdateFluidTemplate(Path, key => contentTemplate.Template);
                    }
                }
                if (template == null)
                {
                    return;
                }
                // The model becomes a JSON tree so the template reads its properties by name; a
                // null model stays null instead of being converted.
                var model = new FluidContentWidgetViewModel
                {
                    Model = context.ViewData.Model == null ? null : new JObjectAccessor(JObject.FromObject(context.ViewData.Model)),
                    ViewContext = new JObjectAccessor(JObject.FromObject(ActionContextExtend.GetViewContext(context)))
                };
                context.Writer.Write(await FluidTemplateExtend.RenderAsync(template, model, services));
            }
        }
    }
}
