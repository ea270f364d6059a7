using ALDAVAN.Widget;

namespace ALDAVAN.Fluid.Models
{
    /// <summary>
    /// A widget whose fields are defined by the user: PropertySchema is an ExtendPropertyCollection as JSON.
    /// </summary>
    public class ExtendableWidget : SimpleWidgetBase
    {
        public string PropertySchema { get; set; }
    }
}
