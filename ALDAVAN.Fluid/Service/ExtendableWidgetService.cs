/*
 * Widget service for ExtendableWidget. On display it builds an ExtendableWidgetViewModel from the
 * widget's base fields and from the extended properties deserialized out of its PropertySchema
 * string.
 */
using Easy;
using Easy.Models;
using ALDAVAN.Fluid.Models;
using ALDAVAN.Fluid.ViewModel;
using ALDAVAN.Widget;

namespace ALDAVAN.Fluid.Service
{
    public class ExtendableWidgetService : SimpleWidgetService<ExtendableWidget>
    {
        public ExtendableWidgetService(IWidgetBasePartService widgetBasePartService, IApplicationContext applicationContext, CMSDbContext dbContext)
            : base(widgetBasePartService, applicationContext, dbContext)
        {
        }

        /// <summary>
        /// Shows the widget with its fields read from PropertySchema.
        /// </summary>
        public override object Display(WidgetDisplayContext widgetDisplayContext)
        {
            var widget = (ExtendableWidget)widgetDisplayContext.Widget;
            var viewModel = new ExtendableWidgetViewModel();
            // Base widget fields are copied first; only Properties is filled afterwards.
            widget.CopyBaseTo(viewModel);
            string error;
            viewModel.Properties = ExtendPropertyCollection.Deserialize(widget.PropertySchema, out error);
            return viewModel;
        }
    }
}
