/*
 * Engine on/off flags; FluidViewEngine decides whether the Fluid engine gets registered.
 */
namespace ALDAVAN.Fluid.ViewEngine
{
    public class ViewEngineOptions
    {
		public bool FluidViewEngine { get; set; }
		public bool RazorViewEngine { get; set; }
    }
}
