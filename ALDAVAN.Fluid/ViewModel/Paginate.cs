using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Routing;

namespace ALDAVAN.Fluid.ViewModel
{
    /// <summary>
    /// A page of a list for Liquid views, with the route values of the current request for pager links.
    /// </summary>
    public class Paginate
    {
        public Paginate(RouteData routeData)
        {
            RouteData = routeData.Values.ToDictionary(m => m.Key, m => m.Value?.ToString());
        }

        public Dictionary<string, string> RouteData { get; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public long RecordCount { get; set; }

        public int PageCount
        {
            get { return PageSize > 0 ? (int)Math.Ceiling(RecordCount / (double)PageSize) : 0; }
        }
    }
}
