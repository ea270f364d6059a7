/*
 * Widget that carries an extendable set of properties alongside the standard WidgetBase fields.
 */
using Easy.Models;
using ALDAVAN.Widget;

namespace ALDAVAN.Fluid.ViewModel
{
    public class ExtendableWidgetViewModel : WidgetBase, IExtendAbleObject
    {
        public ExtendPropertyCollection Properties
        {
            get;
            set;
        }
    }
}
