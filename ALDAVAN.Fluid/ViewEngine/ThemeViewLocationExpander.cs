using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.Extensions.DependencyInjection;

namespace ALDAVAN.Fluid.ViewEngine
{
    /// <summary>
    /// Lets Razor look for .cshtml views in the current theme's folders before the usual locations,
    /// so a theme view overrides a plug-in's view.
    /// </summary>
    public class ThemeViewLocationExpander : IViewLocationExpander
    {
        public const string RazorViewExtension = ".cshtml";

        public void PopulateValues(ViewLocationExpanderContext context)
        {
            context.Values["theme"] = GetFormatService(context).GetCurrentTheme();
        }

        public IEnumerable<string> ExpandViewLocations(ViewLocationExpanderContext context, IEnumerable<string> viewLocations)
        {
            return GetFormatService(context).GetViewLocationFormats(RazorViewExtension).Concat(viewLocations);
        }

        private static IThemeViewLocationFormatService GetFormatService(ViewLocationExpanderContext context)
        {
            return context.ActionContext.HttpContext.RequestServices.GetRequiredService<IThemeViewLocationFormatService>();
        }
    }
}
