/*
 * Links a widget part to a stored content template by rewriting the part's PartialView. Get finds
 * the template the view names, Save stores it and points the view at it, and Reset restores the
 * view recorded in the template's ApplyTo. The template and the part live in two services and are
 * written one after the other, template first.
 */
using Easy;
using ALDAVAN.Fluid.Models;
using ALDAVAN.Fluid.ViewEngine;
using ALDAVAN.Widget;

namespace ALDAVAN.Fluid.Service
{
    /// <summary>
    /// The Liquid template of one widget: saving it makes the widget's part name the template
    /// (PartialView "FluidView-{ID}"); resetting gives the part back the view the template stood in for.
    /// </summary>
    public class WidgetFluidTemplateService : IWidgetFluidTemplateService
    {
        private readonly IWidgetBasePartService _widgetBasePartService;
        private readonly IContentTemplateService _contentTemplateService;

        public WidgetFluidTemplateService(IWidgetBasePartService widgetBasePartService, IContentTemplateService contentTemplateService)
        {
            _widgetBasePartService = widgetBasePartService;
            _contentTemplateService = contentTemplateService;
        }

        private static bool IsFluidView(string partialView)
        {
            return partialView != null && partialView.StartsWith(FluidTemplateViewEngine.ViewNamePrefix);
        }

        /// <summary>
        /// Returns the number after the prefix, or 0 when the view is not a template view or the
        /// rest is not a number: "FluidView-12" gives 12, while "FluidView-x" and "Article" give 0.
        /// </summary>
        private static int GetTemplateId(string partialView)
        {
            int id;
            return IsFluidView(partialView) && int.TryParse(partialView.Substring(FluidTemplateViewEngine.ViewNamePrefix.Length), out id) ? id : 0;
        }

        /// <summary>
        /// The widget's template, or a new one from the default Liquid of the widget's view.
        /// Null for an unknown widget.
        /// </summary>
        public ContentTemplate Get(string widgetId)
        {
            var part = _widgetBasePartService.Get(widgetId);
            if (part == null)
            {
                return null;
            }
            var template = _contentTemplateService.Get(GetTemplateId(part.PartialView));
            // Without a stored template, an unsaved one is built whose ApplyTo records the
            // widget's current view and whose source is that view's default Liquid.
            return template ?? new ContentTemplate
            {
                Title = part.Title ?? part.WidgetName,
                ApplyTo = part.PartialView,
                Template = _contentTemplateService.GetDefaultTemplate(part.PartialView)
            };
        }

        public ErrorOr<ContentTemplate> Save(ContentTemplate template, string widgetId)
        {
            var part = _widgetBasePartService.Get(widgetId);
            if (part == null)
            {
                return new Error("widgetId", "Widget not found");
            }
            // ApplyTo is set here only while the part still names its own view, as on a first
            // save, so Reset can return to that view. Later saves, with the part already on a
            // template view, leave ApplyTo as the caller gives it.
            if (!IsFluidView(part.PartialView))
            {
                template.ApplyTo = part.PartialView;
            }
            var result = template.ID > 0 ? _contentTemplateService.Update(template) : _contentTemplateService.Add(template);
            if (result.HasError)
            {
                return result;
            }
            // The part is repointed only after the store call succeeded. The name uses template.ID
            // as it stands after that call, e.g. "FluidView-7".
            part.PartialView = FluidTemplateViewEngine.ViewNamePrefix + template.ID;
            _widgetBasePartService.Update(part);
            return result;
        }

        public void Reset(string widgetId)
        {
            var part = _widgetBasePartService.Get(widgetId);
            var template = part == null ? null : _contentTemplateService.Get(GetTemplateId(part.PartialView));
            if (template != null)
            {
                part.PartialView = template.ApplyTo;
                _widgetBasePartService.Update(part);
            }
        }
    }
}
