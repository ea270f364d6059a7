using System;
using System.Collections.Concurrent;
using Fluid;

namespace ALDAVAN.Fluid.FluidEngine
{
    /// <summary>
    /// Parses Liquid with Fluid and keeps compiled templates by name (one instance for the application).
    /// </summary>
    public class FluidTemplateParser : IFluidTemplateParser
    {
        private readonly FluidParser _parser = new FluidParser();
        private readonly ConcurrentDictionary<string, IFluidTemplate> _templates = new ConcurrentDictionary<string, IFluidTemplate>();

        public bool TryParse(string source, out IFluidTemplate template, out string error)
        {
            return _parser.TryParse(source ?? string.Empty, out template, out error);
        }

        /// <summary>
        /// Compiles the source the factory gives for the name and keeps it under that name.
        /// Bad Liquid throws, and the template kept before stays.
        /// </summary>
        public IFluidTemplate UpdateFluidTemplate(string name, Func<string, string> sourceFactory)
        {
            IFluidTemplate template;
            string error;
            if (!TryParse(sourceFactory(name), out template, out error))
            {
                throw new Exception(error);
            }
            _templates[name] = template;
            return template;
        }

        public IFluidTemplate GetFluidTemplate(string name)
        {
            IFluidTemplate template;
            _templates.TryGetValue(name, out template);
            return template;
        }
    }
}
