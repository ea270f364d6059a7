using Easy;
using Microsoft.EntityFrameworkCore;
using ALDAVAN.Search.Models;
using ALDAVAN.Widget;

namespace ALDAVAN.Search.Service
{
    /// <summary>
    /// The search widget, kept in its base part; it shows itself: a form to the search page and
    /// its keywords.
    /// </summary>
    public class SearchWidgetService : SimpleWidgetService<SearchWidget>
    {
        public SearchWidgetService(IWidgetBasePartService widgetBasePartService, IApplicationContext applicationContext, DbContext dbContext)
            : base(widgetBasePartService, applicationContext, dbContext)
        {
        }
    }
}
