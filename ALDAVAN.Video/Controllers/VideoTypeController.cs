/*
 * Back-office MVC controller for video types, which form a tree through ParentID. Like the video
 * controller, it hides the entity-only inherited create and edit actions and saves through
 * CultureFlag-aware overloads that merge service errors into ModelState. It also serves the
 * current culture's types as a JSON tree, a selection view, and a Move action that repositions a
 * type and reports the outcome as JSON.
 */
using Easy;
using Easy.Constant;
using Easy.Extend;
using Easy.Mvc;
using Easy.Mvc.Authorize;
using Easy.Mvc.Controllers;
using ALDAVAN.Video.Models;
using ALDAVAN.Video.Service;
using Microsoft.AspNetCore.Mvc;
using Easy.RepositoryPattern;
using Easy.ViewPort.jsTree;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using ALDAVAN.MultiLanguage;
using Easy.LINQ.Query;
using ALDAVAN.Video.ActionFilter;

namespace ALDAVAN.Video.Controllers
{
    [DefaultAuthorize]
    public class VideoTypeController : BasicController<VideoType, int, IVideoTypeService>
    {
        private readonly IApplicationContextAccessor _applicationContextAccessor;

        public VideoTypeController(
            IVideoTypeService service,
            IApplicationContextAccessor applicationContextAccessor) : base(service)
        {
            _applicationContextAccessor = applicationContextAccessor;
        }

        /// <summary>
        /// [NonAction] removes these inherited overloads from routing so posts bind to the
        /// CultureFlag overloads below.
        /// </summary>
        [NonAction]
        public override IActionResult Create()
        {
            return base.Create();
        }
        [NonAction]
        public override IActionResult Create(VideoType entity)
        {
            return base.Create(entity);
        }
        [NonAction]
        public override IActionResult Edit(VideoType entity)
        {
            return base.Edit(entity);
        }
        #region View
        [DefaultAuthorize(Policy = "VideoType_View")]
        public override IActionResult Index()
        {
            return base.Index();
        }
        #endregion

        #region Create
        /// <summary>
        /// Unlike the POST below, this GET carries only the class-level DefaultAuthorize. ParentID
        /// is applied only when starting a blank type, not when preparing a translation from
        /// ContentID and CultureID.
        /// </summary>
        public IActionResult Create(int? ParentID, int? ContentID, int? CultureID)
        {
            VideoType entity = null;
            if (ContentID.HasValue && CultureID.HasValue)
            {
                entity = Service.Get(ContentID.Value);
                entity.CultureID = CultureID.Value;
            }
            else
            {
                entity = new VideoType();
                if (ParentID.HasValue)
                {
                    entity.ParentID = ParentID.Value;
                }
            }
            return View(entity);
        }
        [HttpPost]
        [DefaultAuthorize(Policy = "VideoType_Manage")]
        public IActionResult Create(VideoType entity, CultureFlag cultureFlag)
        {
            if (ModelState.IsValid)
            {
                var result = Service.Add(entity, cultureFlag);
                if (result.HasError)
                {
                    ModelState.Merge(result);
                    cultureFlag.Resotre(entity);
                    return View(entity);
                }
                if (entity.ActionType.HasFlag(ActionType.SaveAndClose))
                {
                    return RedirectToAction("Index");
                }
                return RedirectToAction("Edit", new { Id = entity.ID });
            }
            cultureFlag.Resotre(entity);
            return View(entity);
        }

        #endregion
        #region Edit
        [DefaultAuthorize(Policy = "VideoType_Manage")]
        public override IActionResult Edit(int Id)
        {
            return base.Edit(Id);
        }
        [HttpPost]
        [DefaultAuthorize(Policy = "VideoType_Manage")]
        public IActionResult Edit(VideoType entity, CultureFlag cultureFlag)
        {
            // Delete runs before validation, as in the video editor. A removed record whose ID
            // equals its ContentID returns to the list; otherwise the editor opens for the
            // ContentID record.
            if (entity.ActionType.HasFlag(ActionType.Delete))
            {
                Service.Remove(entity.ID);
                if (entity.ID.ToString() == entity.ContentID)
                {
                    return RedirectToAction("Index");
                }
                return RedirectToAction("Edit", new { Id = entity.ContentID });
            }
            if (ModelState.IsValid)
            {
                var result = Service.Update(entity, cultureFlag);
                if (result.HasError)
                {
                    ModelState.Merge(result);
                    cultureFlag.Resotre(entity);
                    return View(entity);
                }
                if (entity.ActionType.HasFlag(ActionType.SaveAndClose))
                {
                    return RedirectToAction("Index");
                }
                return RedirectToAction("Edit", new { Id = entity.ID });
            }
            cultureFlag.Resotre(entity);
            return View(entity);
        }
        #endregion

        [DefaultAuthorize(Policy = "VideoType_View")]
        public JsonResult GetVideoTypeTree()
        {
            // Types are kept only for the current culture and ordered by DisplayOrder, falling
            // back to ID when it is null; for example, a type with ID 5 and no DisplayOrder sorts
            // as 5.
            var items = Service.Get().Where(m => m.CultureID == _applicationContextAccessor.Current.CurrentCulture.CultureID)
                .OrderBy(m => m.DisplayOrder ?? m.ID).ToList();
            // Each node uses ID as its key, Title as its text and ParentID as its parent key.
            // Types whose ParentID renders as "0" become top-level nodes.
            var tree = new Tree<VideoType>().Source(items).ToNode(m => m.ID.ToString(), m => m.Title, m => m.ParentID.ToString(), "0");
            return Json(tree);
        }

        [DefaultAuthorize(Policy = "VideoType_Manage")]
        public override IActionResult Copy(int Id)
        {
            return base.Copy(Id);
        }

        /// <summary>
        /// Unlike the video controller, the copy post here goes straight to the base implementation
        /// without a CultureFlag.
        /// </summary>
        [HttpPost]
        [DefaultAuthorize(Policy = "VideoType_Manage")]
        public override IActionResult Copy(VideoType entity)
        {
            return base.Copy(entity);
        }

        #region Delete
        [HttpPost]
        [DefaultAuthorize(Policy = "VideoType_Manage")]
        public override IActionResult Delete(int id)
        {
            return base.Delete(id);
        }
        #endregion


        [DefaultAuthorize(Policy = "VideoType_View")]
        public IActionResult Select(int? selected)
        {
            // The optional id is passed to the view through ViewBag and is null when the query
            // omits it.
            ViewBag.Selected = selected;
            return View();
        }

        [HttpPost]
        [DefaultAuthorize(Policy = "VideoType_Manage")]
        public JsonResult Move(int id, int parentId, int position)
        {
            // Any exception from Move is caught and returned as an Error AjaxResult carrying its
            // message, so the caller always gets JSON. Success returns Normal with an empty
            // message.
            try
            {
                Service.Move(id, parentId, position);
                return Json(new AjaxResult(AjaxStatus.Normal, string.Empty));
            }
            catch (Exception ex)
            {
                return Json(new AjaxResult(AjaxStatus.Error, ex.Message));
            }
        }
    }
}
