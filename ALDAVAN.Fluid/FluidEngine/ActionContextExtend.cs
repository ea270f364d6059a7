using System.Collections.Generic;
using System.Linq;
using ALDAVAN.Fluid.ViewModel;

namespace ALDAVAN.Fluid.FluidEngine
{
    /// <summary>
    /// Copies the parts of an MVC view context that Liquid views read into plain dictionaries.
    /// </summary>
    public static class ActionContextExtend
    {
        public static ViewContext GetViewContext(Microsoft.AspNetCore.Mvc.Rendering.ViewContext viewContext)
        {
            var request = viewContext.HttpContext.Request;
            return new ViewContext
            {
                Path = request.Path.Value,
                RouteData = viewContext.RouteData.Values.ToDictionary(m => m.Key, m => m.Value?.ToString()),
                Query = request.Query.ToDictionary(m => m.Key, m => m.Value.ToString())
            };
        }

        /// <summary>
        /// Each field with errors gives its error messages joined by a space.
        /// </summary>
        public static Dictionary<string, string> GetModelState(Microsoft.AspNetCore.Mvc.Rendering.ViewContext viewContext)
        {
            return viewContext.ModelState
                .Where(m => m.Value.Errors.Count > 0)
                .ToDictionary(m => m.Key, m => string.Join(" ", m.Value.Errors.Select(e => e.ErrorMessage)));
        }

        public static Dictionary<string, string> GetTempData(Microsoft.AspNetCore.Mvc.Rendering.ViewContext viewContext)
        {
            return viewContext.TempData == null
                ? new Dictionary<string, string>()
                : viewContext.TempData.ToDictionary(m => m.Key, m => m.Value?.ToString());
        }
    }
}
