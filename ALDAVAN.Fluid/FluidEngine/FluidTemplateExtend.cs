/*
 * Makes Newtonsoft JSON values readable by Fluid templates and renders a compiled template against
 * a model. The static Options is built once and shared by every RenderAsync call, which pairs it
 * with the registered text encoder or the default options' encoder.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Fluid;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using ALDAVAN.Fluid.Models;
using ALDAVAN.Fluid.ViewEngine;

namespace ALDAVAN.Fluid.FluidEngine
{
    public static class FluidTemplateExtend
    {
        /// <summary>
        /// JSON values (JObjectAccessor, JObject, JArray, JValue) are read by templates as plain
        /// dictionaries, lists and values; member names ignore case.
        /// </summary>
        public static readonly TemplateOptions Options = new TemplateOptionsBuilder()
            .AddValueConverter(value =>
            {
                // Returning null for any other type leaves the value to Fluid's own conversion.
                switch (value)
                {
                    case JObjectAccessor accessor:
                        return ToDictionary(accessor.JObject);
                    case JObject jObject:
                        return ToDictionary(jObject);
                    case JArray jArray:
                        // Elements stay JTokens, so nested JSON is converted again as the template
                        // reaches it.
                        return jArray.Cast<object>().ToList();
                    case JValue jValue:
                        return jValue.Value;
                }
                return null;
            })
            .Build();

        private static object ToDictionary(JObject jObject)
        {
            // Values stay JTokens, and a key "Title" is also found as "title".
            return jObject.Properties().ToDictionary(m => m.Name, m => (object)m.Value, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Renders the template with the model, encoded with the TextEncoder of FluidViewEngineOptions.
        /// </summary>
        public static async Task<string> RenderAsync(IFluidTemplate template, object model, IServiceProvider services)
        {
            // Falls back to a new FluidViewEngineOptions when no options are registered.
            var encoder = services.GetService<IOptions<FluidViewEngineOptions>>()?.Value.TextEncoder ?? new FluidViewEngineOptions().TextEncoder;
            var context = new TemplateContext(model, Options);
            return await template.RenderAsync(context, encoder, true);
        }
    }
}
