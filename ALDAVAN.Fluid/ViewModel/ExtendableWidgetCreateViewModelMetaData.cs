/*
 * Configures the create form for an extendable widget. The page ID and the type names travel as
 * hidden fields, and the widget name is a required text box. The zone is a required drop-down
 * filled from view data under "ViewDataKey_Zones", and PropertyDescriptor uses the field editor.
 */
using System.Linq;
using Easy.Constant;
using Easy.MetaData;
using System.ComponentModel.DataAnnotations;
using Easy;
using ALDAVAN.Fluid.Extend;

namespace ALDAVAN.Fluid.ViewModel
{
    class ExtendableWidgetCreateViewModelMetaData : ViewMetaData<ExtendableWidgetCreateViewModel>
    {
        protected override void ViewConfigure()
        {
            ViewConfig(m => m.PageId).AsHidden().Required();
            ViewConfig(m => m.AssemblyName).AsHidden();
            ViewConfig(m => m.ServiceTypeName).AsHidden();
            ViewConfig(m => m.ViewModelTypeName).AsHidden();

            ViewConfig(m => m.WidgetName)
			.AsTextBox()
			.Order(1)
			.Required();
            ViewConfig(m => m.ZoneId)
			.AsDropDownList()
            .DataSource("ViewDataKey_Zones", SourceType.ViewData)
			.Required();
            ViewConfig(m => m.PropertyDescriptor)
			.AsTextArea().Order(2)
            .AsFieldEditor()
			.Required();

        }
    }
}
