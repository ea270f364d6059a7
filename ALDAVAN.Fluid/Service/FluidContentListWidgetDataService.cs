using System.Linq;
using Easy;
using Easy.RepositoryPattern;
using ALDAVAN.Fluid.Models;

namespace ALDAVAN.Fluid.Service
{
    public class FluidContentListWidgetDataService : ServiceBase<FluidContentListWidgetData>, IFluidContentListWidgetDataService
    {
        public FluidContentListWidgetDataService(IApplicationContext applicationContext, CMSDbContext dbContext) : base(applicationContext, dbContext)
        {
        }

        /// <summary>
        /// A DetailPageUrl equal to the old URL, or under it ("{old}/..."), gets the new URL in
        /// place of the old one.
        /// </summary>
        public void UpdateDetailPageUrl(string oldUrl, string newUrl)
        {
            var oldPath = oldUrl.TrimEnd('/');
            var children = oldPath + "/";
            var widgets = Get(m => m.DetailPageUrl == oldPath || m.DetailPageUrl.StartsWith(children)).ToArray();
            foreach (var widget in widgets)
            {
                widget.DetailPageUrl = newUrl.TrimEnd('/') + widget.DetailPageUrl.Substring(oldPath.Length);
            }
            if (widgets.Any())
            {
                UpdateRange(widgets);
            }
        }
    }
}
