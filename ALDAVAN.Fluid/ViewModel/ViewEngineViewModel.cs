/*
 * Shape that FluidRendering serializes to JSON for a .liquid view: the model, the view context,
 * paging, view data, and model state and temp data as string dictionaries.
 */
using System;
using System.Collections.Generic;

namespace ALDAVAN.Fluid.ViewModel
{
    public class ViewEngineViewModel
    {

        public Object Model { get; set; }

        public ViewContext ViewContext { get; set; }

        public Paginate Pagin { get; set; }

        public Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary ViewData { get; set; }

        public Dictionary<string, string> ModelState
        {
            get; set;
        }
        public Dictionary<string, string> TempData { get; set; }
    }
}
