using Newtonsoft.Json.Linq;

namespace ALDAVAN.Fluid.Models
{
    /// <summary>
    /// Hands JSON data to Liquid templates: FluidTemplateExtend reads its object as the template's values.
    /// </summary>
    public class JObjectAccessor
    {
        public JObjectAccessor(JObject jObject)
        {
            JObject = jObject;
        }

        public JObject JObject { get; }
    }
}
