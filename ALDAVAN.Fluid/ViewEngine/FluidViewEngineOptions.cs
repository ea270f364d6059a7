/*
 * Holds the Fluid view engine settings: a text encoder, HTML by default, and an optional file
 * provider, which FluidRendering replaces with the content root when it is null.
 */
using System.Text.Encodings.Web;
using Microsoft.Extensions.Options;

namespace ALDAVAN.Fluid.ViewEngine
{
    public class FluidViewEngineOptions
    {
        public TextEncoder TextEncoder = HtmlEncoder.Default;
        public Microsoft.Extensions.FileProviders.IFileProvider FileProvider { get; set; }
    }

    public  class FluidViewEngineOptionsSetup : ConfigureOptions<FluidViewEngineOptions>
    {
        public FluidViewEngineOptionsSetup()
            : base(options => { })
        {
        }
    }
}
