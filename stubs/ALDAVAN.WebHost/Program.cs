// Stand-in start of the CMS web site: registers the host stand-in, creates the plug-ins and lets
// each configure its services, then creates the schema and maps the routes.
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace ALDAVAN.WebHost
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var plugins = new PluginBase[]
            {
                new ALDAVAN.Fluid.FluidPlug(),
                new ALDAVAN.Search.SearchPlug(),
                new ALDAVAN.Video.VideoPlug(),
            };
            builder.Services.AddCMSHost(builder.Configuration, plugins).AddRazorRuntimeCompilation();
            var app = builder.Build();
            app.UseCMSHost();
            app.Run();
        }
    }
}
