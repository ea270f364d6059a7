/*
 * Marker contract for the Liquid view engine, adding nothing to IViewEngine.
 */
using Microsoft.AspNetCore.Mvc.ViewEngines;

namespace ALDAVAN.Fluid.ViewEngine
{
    public interface IFluidViewEngine : IViewEngine
    {
    }
}
