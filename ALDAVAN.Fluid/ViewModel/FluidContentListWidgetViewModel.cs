/*
 * Template model for a content list widget: the content items and paging as JSON accessors, plus
 * the detail page URL and the view context.
 */
using Easy.RepositoryPattern;
using Newtonsoft.Json.Linq;
using ALDAVAN.Fluid.Models;

namespace ALDAVAN.Fluid.ViewModel
{
    public class FluidContentListWidgetViewModel
    {
        public string DetailPageUrl
        {
            get;
            set;
        }
        public JObjectAccessor[] Model { get; set; }
        public JObjectAccessor Pagin { get; set; }

        public JObjectAccessor ViewContext { get; set; }
    }
}
