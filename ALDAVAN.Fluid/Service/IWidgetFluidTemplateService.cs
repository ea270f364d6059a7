/*
 * Contract for getting, saving and resetting the Liquid template that stands in for one widget's
 * view.
 */
using Easy;
using ALDAVAN.Fluid.Models;

namespace ALDAVAN.Fluid.Service
{
    public interface IWidgetFluidTemplateService
    {
        ContentTemplate Get(string widgetId);
        ErrorOr<ContentTemplate> Save(ContentTemplate template, string widgetId);
        void Reset(string widgetId);
    }
}
