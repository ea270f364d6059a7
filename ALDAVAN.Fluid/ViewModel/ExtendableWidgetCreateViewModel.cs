/*
 * Form data for creating an extendable widget: its page and zone, widget name, type names and
 * property descriptor.
 */
namespace ALDAVAN.Fluid.ViewModel
{
    public class ExtendableWidgetCreateViewModel
    {
        public string PageId { get; set; }
        public string ZoneId { get; set; }
        public string WidgetName { get; set; }
        public string AssemblyName { get; set; }
        public string ServiceTypeName { get; set; }
        public string ViewModelTypeName { get; set; }
        public string PropertyDescriptor { get; set; }
    }
}
