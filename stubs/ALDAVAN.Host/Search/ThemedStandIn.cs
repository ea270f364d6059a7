// Stand-in for the CMS host's [Themed] filter, which marks an action as a page of the site.
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace ALDAVAN.Filter
{
    /// <summary>
    /// Marks an action whose view is a page of the site: the view gets the current theme's ID as
    /// ViewData["Theme"].
    /// </summary>
    public class ThemedAttribute : Microsoft.AspNetCore.Mvc.Filters.ResultFilterAttribute
    {
        public override void OnResultExecuting(Microsoft.AspNetCore.Mvc.Filters.ResultExecutingContext context)
        {
            if (context.Result is ViewResult view)
            {
                view.ViewData["Theme"] = context.HttpContext.RequestServices.GetRequiredService<Theme.IThemeService>().GetCurrentTheme().ID;
            }
        }
    }
}
