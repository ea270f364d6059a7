/*
 * Exposes create, edit, copy and delete actions for ContentGroup records with int keys. Each
 * override hands its call straight to the BasicController base and returns the base result
 * unchanged, so apart from authorization the behaviour comes from the base class and the injected
 * IContentGroupService.
 */
using Easy.Mvc.Authorize;
using Easy.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using ALDAVAN.Fluid.Models;
using ALDAVAN.Fluid.Service;

namespace ALDAVAN.Fluid.Controllers
{
    /// <summary>
    /// Viewing groups needs ContentType_View. Every action that changes a group is overridden only
    /// to require ContentType_Manage, so groups share content-type permissions.
    /// </summary>
    [DefaultAuthorize(Policy = "ContentType_View")]
    public class ContentGroupController : BasicController<ContentGroup, int, IContentGroupService>
    {
        /// <summary>
        /// The injected service only goes to the base constructor, and this class keeps no state of
        /// its own.
        /// </summary>
        public ContentGroupController(IContentGroupService service)
            : base(service)
        {

        }

        /// <summary>
        /// The override exists just to carry the stricter policy, and its body only forwards the
        /// call.
        /// </summary>
        [DefaultAuthorize(Policy = "ContentType_Manage")]
        public override IActionResult Edit(int Id)
        {
            return base.Edit(Id);
        }

        /// <summary>
        /// The GET and POST overloads each need their own attribute, because the policy on one does
        /// not cover the other.
        /// </summary>
        [HttpPost]
        [DefaultAuthorize(Policy = "ContentType_Manage")]
        public override IActionResult Edit(ContentGroup entity)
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
        public override IActionResult Create(ContentGroup entity)
        {
            return base.Create(entity);
        }

        /// <summary>
        /// Copy needs Manage both to show its form and to post it, just like Create and Edit.
        /// </summary>
        [DefaultAuthorize(Policy = "ContentType_Manage")]
        public override IActionResult Copy(int Id)
        {
            return base.Copy(Id);
        }

        [HttpPost]
        [DefaultAuthorize(Policy = "ContentType_Manage")]
        public override IActionResult Copy(ContentGroup entity)
        {
            return base.Copy(entity);
        }

        /// <summary>
        /// HttpPost limits Delete to POST requests, so a plain link cannot reach it.
        /// </summary>
        [HttpPost]
        [DefaultAuthorize(Policy = "ContentType_Manage")]
        public override IActionResult Delete(int id)
        {
            return base.Delete(id);
        }
    }
}
