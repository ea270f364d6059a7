/*
 * Holds a single rendered result string for a Fluid content view.
 */
namespace ALDAVAN.Fluid.ViewModel
{
    public class FluidContentViewModel
    {
        public string Result { get; set; }
    }
}
