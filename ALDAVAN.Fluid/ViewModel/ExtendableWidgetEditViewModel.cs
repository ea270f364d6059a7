/*
 * Edit form model for an extendable widget: a hidden, required widget ID plus a required
 * PropertyDescriptor entered through a text area with the field editor, as configured by the
 * metadata class.
 */
using System.Linq;
using Easy.Constant;
using Easy.MetaData;
using System.ComponentModel.DataAnnotations;
using ALDAVAN.Fluid.Extend;
namespace ALDAVAN.Fluid.ViewModel
{
    public class ExtendableWidgetEditViewModel
    {
        public string WidgetId { get; set; }
        public string PropertyDescriptor { get; set; }
    }

    class ExtendableWidgetEditViewModelMetaData : ViewMetaData<ExtendableWidgetEditViewModel>
    {
        protected override void ViewConfigure()
        {
            ViewConfig(m => m.WidgetId).AsHidden().Required();

            ViewConfig(m => m.PropertyDescriptor)
			.AsTextArea().Order(2)
            .AsFieldEditor()
			.Required();

        }
    }
}
