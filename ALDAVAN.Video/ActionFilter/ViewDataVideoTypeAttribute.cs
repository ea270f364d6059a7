/*
 * After an action returns a view, puts into that view's ViewData the video types of the request's
 * current culture. The types come from IVideoTypeService and are sorted by DisplayOrder, or by ID
 * when that is null.
 */
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using ALDAVAN.Video.Service;

namespace ALDAVAN.Video.ActionFilter
{
    /// <summary>
    /// Gives a view the current culture's video types in ViewData["VideoTypes"].
    /// </summary>
    public class ViewDataVideoTypeAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            // Only view results get the list. Redirects, JSON and other results pass through
            // unchanged, so no query runs for them.
            if (filterContext.Result is ViewResult viewResult)
            {
                var cultureId = filterContext.HttpContext.RequestServices.GetService<IApplicationContextAccessor>().Current.CurrentCulture.CultureID;
                // The sort key is DisplayOrder ?? ID. For example, type A with order 2 and type B
                // with no order and ID 1 give keys 2 and 1, so B comes first.
                viewResult.ViewData["VideoTypes"] = filterContext.HttpContext.RequestServices.GetService<IVideoTypeService>()
                    .Get(m => m.CultureID == cultureId).OrderBy(m => m.DisplayOrder ?? m.ID).ToList();
            }
        }
    }
}
