/*
 * MVC view for one .liquid path: RenderAsync has IFluidRendering produce the whole page as a
 * string and then writes it to the view context's writer in a single call.
 */
using Microsoft.AspNetCore.Mvc.ViewEngines;
using System;
using System.Threading.Tasks;

namespace ALDAVAN.Fluid.ViewEngine
{
    public class FluidView : IView
    {
        private IFluidRendering _fluidRendering;
        public FluidView(string path, IFluidRendering fluidRendering)
        {
            Path = path;
            _fluidRendering = fluidRendering;
        }
        public string Path { get; }

        public async Task RenderAsync(Microsoft.AspNetCore.Mvc.Rendering.ViewContext context)
        {
            string result =await _fluidRendering.RenderAsync(this.Path, context);
            context.Writer.Write(result);
        }
    }
}
