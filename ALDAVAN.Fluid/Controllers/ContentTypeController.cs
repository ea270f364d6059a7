/*
 * Serves create, edit, copy and delete actions for ContentType records through the BasicController
 * base and IContentTypeService. Most overrides only add the ContentType_Manage policy and forward
 * the call to the base. The GET Copy action builds its form itself from Service.Get, and
 * CreateInstance supplies the starting object for new types.
 */
using Easy;
using Easy.Mvc.Authorize;
using Easy.Mvc.Controllers;
using Easy.RepositoryPattern;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using ALDAVAN.Fluid.Models;
using ALDAVAN.Fluid.Service;

namespace ALDAVAN.Fluid.Controllers
{
    /// <summary>
    /// This policy covers inherited actions that are not overridden here, and the overrides below
    /// add the Manage policy on top of it.
    /// </summary>
    [DefaultAuthorize(Policy = "ContentType_View")]
    public class ContentTypeController : BasicController<ContentType, int, IContentTypeService>
    {
        public ContentTypeController(IContentTypeService service)
         : base(service)
        {

        }

        /// <summary>
        /// Like the other forwarding overrides, this only adds authorization and keeps the base
        /// behaviour.
        /// </summary>
        [DefaultAuthorize(Policy = "ContentType_Manage")]
        public override IActionResult Edit(int Id)
        {
            return base.Edit(Id);
        }

        [HttpPost]
        [DefaultAuthorize(Policy = "ContentType_Manage")]
        public override IActionResult Edit(ContentType entity)
        {
            return base.Edit(entity);
        }

        [DefaultAuthorize(Policy = "ContentType_Manage")]
        public override IActionResult Create()
        {
            return base.Create();
        }

        [HttpPost]
        [DefaultAuthorize(Policy = "ContentType_Manage")]
        public override IActionResult Create(ContentType entity)
        {
            return base.Create(entity);
        }

        [DefaultAuthorize(Policy = "ContentType_Manage")]
        public override IActionResult Copy(int Id)
        {
            // Shows the Create form prefilled from the source type, so posting it creates a new
            // content type.
            return View("Create", Service.Get(Id));
        }

        /// <summary>
        /// Only the GET side of Copy is customized, and the posted form still goes to the base Copy
        /// handler.
        /// </summary>
        [HttpPost]
        [DefaultAuthorize(Policy = "ContentType_Manage")]
        public override IActionResult Copy(ContentType entity)
        {
            return base.Copy(entity);
        }

        /// <summary>
        /// Delete takes POST only, so a plain GET link cannot trigger it.
        /// </summary>
        [HttpPost]
        [DefaultAuthorize(Policy = "ContentType_Manage")]
        public override IActionResult Delete(int id)
        {
            return base.Delete(id);
        }

        /// <summary>
        /// A new content type starts with an empty JSON object as its schema rather than no schema.
        /// </summary>
        protected override ContentType CreateInstance()
        {
            var result = new ContentType();
            // Code that reads the schema of a new type therefore gets an empty JSON object, not an
            // empty or missing string.
            result.ContentSchema = "{}";
            return result;
        }
    }
}
