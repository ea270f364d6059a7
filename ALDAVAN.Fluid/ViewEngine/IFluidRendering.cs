/*
 * Contract for rendering a Liquid view at a path into a string and for parsing a Liquid file from
 * a file provider.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.FileProviders;

namespace ALDAVAN.Fluid.ViewEngine
{
    public interface IFluidRendering
    {
        Task<string> RenderAsync(string path, Microsoft.AspNetCore.Mvc.Rendering.ViewContext viewContext);
        global::Fluid.IFluidTemplate ParseLiquidFile(string path, IFileProvider fileProvider);
    }
}
