/*
 * Registers the Fluid view engine with MVC only when ViewEngineOptions.FluidViewEngine is true.
 * Inserting it at index 0 makes MVC consult it before every other registered engine.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace ALDAVAN.Fluid.ViewEngine
{
    public class FluidMvcViewOptionsSetup : IConfigureOptions<MvcViewOptions>
    {
        private readonly IFluidViewEngine _fluidViewEngine;
        private readonly ViewEngineOptions _viewEngineOptions;

        public FluidMvcViewOptionsSetup(IFluidViewEngine fluidViewEngine, IOptions<ViewEngineOptions> options
            )
        {
            _fluidViewEngine = fluidViewEngine;
            _viewEngineOptions = options.Value;
        }

        public void Configure(MvcViewOptions options)
        {
            if (_viewEngineOptions.FluidViewEngine)
            {
                options.ViewEngines.Insert(0, _fluidViewEngine);
            }
        }
    }
}
