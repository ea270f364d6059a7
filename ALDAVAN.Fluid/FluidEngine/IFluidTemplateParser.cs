/*
 * Compiles Liquid source into Fluid templates and keeps compiled templates under a name, to be
 * fetched later or rebuilt from a source factory.
 */
using System;

namespace ALDAVAN.Fluid.FluidEngine
{
    public interface IFluidTemplateParser
    {
        bool TryParse(string source, out global::Fluid.IFluidTemplate template, out string error);
        global::Fluid.IFluidTemplate UpdateFluidTemplate(string name, Func<string, string> sourceFactory);
        global::Fluid.IFluidTemplate GetFluidTemplate(string name);
    }
}
