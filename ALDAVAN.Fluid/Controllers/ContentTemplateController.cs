/*
 * Serves the admin screens for content templates through the inherited BasicController actions. It
 * also serves an online editor for the template bound to one widget. Viewing needs
 * ContentTemplate_View from the class attribute, and each create, edit, copy and delete override
 * adds ContentTemplate_Manage. The widget-level actions instead require Page_Manage and go through
 * the widget Fluid template service, keyed by the widget ID string rather than the template's int
 * key.
 */
using Easy;
using Easy.Constant;
using Easy.Extend;
using Easy.Mvc.Authorize;
using Easy.Mvc.Controllers;
using Easy.RepositoryPattern;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using ALDAVAN.Fluid.Models;
using ALDAVAN.Fluid.Service;

namespace ALDAVAN.Fluid.Controllers
{
    [DefaultAuthorize(Policy = "ContentTemplate_View")]
    public class ContentTemplateController : BasicController<ContentTemplate, int, IContentTemplateService>
    {
        /// <summary>
        /// Used only by the widget-level actions; the inherited Service works with ContentTemplate
        /// records by int key.
        /// </summary>
        private readonly IWidgetFluidTemplateService _widgetFluidTemplateService;

        public ContentTemplateController(IContentTemplateService service, IWidgetFluidTemplateService widgetFluidTemplateService)
            : base(service)
        {
            _widgetFluidTemplateService = widgetFluidTemplateService;
        }

        /// <summary>
        /// Overridden only to demand ContentTemplate_Manage on top of the class-level view policy;
        /// the work is the base action's, as in the other plain overrides below.
        /// </summary>
        [DefaultAuthorize(Policy = "ContentTemplate_Manage")]
        public override IActionResult Edit(int Id)
        {
            return base.Edit(Id);
        }

        [HttpPost]
        [DefaultAuthorize(Policy = "ContentTemplate_Manage")]
        public override IActionResult Edit(ContentTemplate entity)
        {
            // An invalid model skips the save and redisplays the form with its validation errors.
            if (ModelState.IsValid)
            {
                var result = Service.Update(entity);
                if (result.HasError)
                {
                    // Merging the failed result lets the redisplayed form show the service's
                    // errors alongside any binding errors.
                    ModelState.Merge(result);
                    return View(entity);
                }
                // ActionType is tested as a flag; with SaveAndClose the user returns to the list,
                // otherwise to the edit page of the saved record.
                if (entity.ActionType.HasFlag(ActionType.SaveAndClose))
                {
                    return RedirectToAction("Index");
                }
                return RedirectToAction("Edit", new { Id = entity.ID });
            }
            return View(entity);
        }

        [DefaultAuthorize(Policy = "ContentTemplate_Manage")]
        public override IActionResult Create()
        {
            return base.Create();
        }

        [HttpPost]
        [DefaultAuthorize(Policy = "ContentTemplate_Manage")]
        public override IActionResult Create(ContentTemplate entity)
        {
            if (ModelState.IsValid)
            {
                var result = Service.Add(entity);
                if (result.HasError)
                {
                    ModelState.Merge(result);
                    return View(entity);
                }
                if (entity.ActionType.HasFlag(ActionType.SaveAndClose))
                {
                    return RedirectToAction("Index");
                }
                // Uses entity.ID, so it relies on Add having set the new key on the entity.
                return RedirectToAction("Edit", new { Id = entity.ID });
            }
            return View(entity);
        }

        [DefaultAuthorize(Policy = "ContentTemplate_Manage")]
        public override IActionResult Copy(int Id)
        {
            return base.Copy(Id);
        }

        [HttpPost]
        [DefaultAuthorize(Policy = "ContentTemplate_Manage")]
        public override IActionResult Copy(ContentTemplate entity)
        {
            return base.Copy(entity);
        }

        [HttpPost]
        [DefaultAuthorize(Policy = "ContentTemplate_Manage")]
        public override IActionResult Delete(int id)
        {
            return base.Delete(id);
        }

        [DefaultAuthorize(Policy = "Page_Manage")]
        public IActionResult EditOnline(string widgetId)
        {
            ViewBag.WidgetId = widgetId;
            // The view gets the widget's template from Get, plus the widget ID in ViewBag.
            return View(_widgetFluidTemplateService.Get(widgetId));
        }

        [HttpPost]
        [DefaultAuthorize(Policy = "Page_Manage")]
        public IActionResult EditOnline(ContentTemplate entity, string widgetId)
        {
            var result = _widgetFluidTemplateService.Save(entity, widgetId);
            // The save result goes back as JSON instead of a redirect.
            return Json(result);
        }

        [DefaultAuthorize(Policy = "Page_Manage")]
        public IActionResult ResetTemplate(string widgetId)
        {
            _widgetFluidTemplateService.Reset(widgetId);
            // Responds with true once Reset returns, without passing on any result from the reset.
            return Json(true);
        }
    }
}
