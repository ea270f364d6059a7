/*
 * Single-content widget template model: the content and view context as JSON accessors.
 */
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using ALDAVAN.Fluid.Models;

namespace ALDAVAN.Fluid.ViewModel
{
    public class FluidContentWidgetViewModel
    {
        public JObjectAccessor Model { get; set; }
        public JObjectAccessor ViewContext { get; set; }
    }
}
