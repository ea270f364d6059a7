using System.Collections.Generic;

namespace ALDAVAN.Fluid.ViewModel
{
    /// <summary>
    /// What a Liquid view sees of the MVC view context: the request path, route values and query.
    /// </summary>
    public class ViewContext
    {
        public string Path { get; set; }
        public Dictionary<string, string> RouteData { get; set; }
        public Dictionary<string, string> Query { get; set; }
    }
}
