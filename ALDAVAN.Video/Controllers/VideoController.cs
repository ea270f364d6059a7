/*
 * Back-office MVC controller for video records, built on the generic BasicController over the
 * video service. It hides the inherited create, edit and copy actions that take only an entity and
 * routes saving through overloads that also take a CultureFlag, so each save calls Service.Add or
 * Service.Update with it. On failure the errors are merged into ModelState and cultureFlag.Resotre
 * is applied before the form is shown again. Listing is limited to the current culture and can be
 * filtered by video type, and each loaded row then gets its video type IDs from the relation
 * service. Each public action requires the Video_View or Video_Manage policy.
 */
using Easy;
using Easy.Constant;
using Easy.Extend;
using Easy.Mvc.Authorize;
using Easy.Mvc.Controllers;
using Easy.RepositoryPattern;
using ALDAVAN.Video.ActionFilter;
using ALDAVAN.Video.Models;
using ALDAVAN.Video.Service;
using Microsoft.AspNetCore.Mvc;
using Easy.Models;
using System.Linq;
using ALDAVAN.MultiLanguage;
using Easy.LINQ.Query;
using System.Linq.Expressions;
using System.Collections.Generic;
using System;

namespace ALDAVAN.Video.Controllers
{
    [DefaultAuthorize]
    [ViewDataVideoType]
    public class VideoController : BasicController<VideoEntity, int, IVideoService>
    {
        private readonly IApplicationContextAccessor _applicationContextAccessor;
        private readonly IVideoTypeRelationService _videoTypeRelationService;

        public VideoController(
            IVideoService service,
            IApplicationContextAccessor applicationContextAccessor,
        IVideoTypeRelationService videoTypeRelationService) : base(service)
        {
            _applicationContextAccessor = applicationContextAccessor;
            _videoTypeRelationService = videoTypeRelationService;
        }


        /// <summary>
        /// [NonAction] keeps these inherited overloads out of routing, so posts bind to the
        /// CultureFlag overloads below instead of being ambiguous.
        /// </summary>
        [NonAction]
        public override IActionResult Create()
        {
            return base.Create();
        }
        [NonAction]
        public override IActionResult Create(VideoEntity entity)
        {
            return base.Create(entity);
        }


        [NonAction]
        public override IActionResult Edit(VideoEntity entity)
        {
            return base.Edit(entity);
        }

        [NonAction]
        public override IActionResult Copy(VideoEntity entity)
        {
            return base.Copy(entity);
        }

        [DefaultAuthorize(Policy = "Video_View")]
        public override IActionResult Index()
        {
            return base.Index();
        }

        #region Create
        [DefaultAuthorize(Policy = "Video_Manage")]
        public IActionResult Create(int? ContentID, int? CultureID)
        {

            VideoEntity entity = null;
            // With both ContentID and CultureID, the form starts from the existing record but
            // carries the requested culture, for adding a translation. Otherwise it starts from a
            // blank record with Active status.
            if (ContentID.HasValue && CultureID.HasValue)
            {
                entity = Service.Get(ContentID.Value);
                entity.CultureID = CultureID.Value;

            }
            else
            {
                entity = new VideoEntity { Status = (int)RecordStatus.Active };
            }
            return View(entity);
        }
        [HttpPost]
        [DefaultAuthorize(Policy = "Video_Manage")]
        public IActionResult Create(VideoEntity entity, CultureFlag cultureFlag)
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
                // ActionType is tested as a flag: SaveAndClose goes back to the list, and
                // otherwise the editor opens for entity.ID as it stands after Add.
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

        [DefaultAuthorize(Policy = "Video_Manage")]
        public override IActionResult Edit(int Id)
        {
            return base.Edit(Id);
        }

        [HttpPost]
        [DefaultAuthorize(Policy = "Video_Manage")]
        public IActionResult Edit(VideoEntity entity, CultureFlag cultureFlag)
        {
            // Delete is checked before ModelState, so a delete request succeeds even when the
            // posted form would fail validation.
            if (entity.ActionType.HasFlag(ActionType.Delete))
            {
                Service.Remove(entity.ID);
                // IDs are compared as strings with ContentID. For example, ID 7 with ContentID "7"
                // goes to Index, while ID 9 with ContentID "7" goes to editing record 7.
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
                // A ReturnUrl query value wins over SaveAndClose, but only if Url.IsLocalUrl
                // accepts it; otherwise the normal redirects below apply.
                if (Request.Query["ReturnUrl"].Count > 0)
                {
                    string returnUrl = Request.Query["ReturnUrl"];
                    if (Url.IsLocalUrl(returnUrl))
                    {
                        return Redirect(returnUrl);
                    }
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

        #region Copy
        [DefaultAuthorize(Policy = "Video_Manage")]
        public override IActionResult Copy(int Id)
        {
            // The loaded record is reshaped into a new unpublished record in the current culture,
            // with no ContentID or culture contents, and is shown with the Create view.
            var entity = Service.Get(Id);
            entity.Title += " - Copy";
            entity.IsPublish = false;
            entity.PublishDate = null;
            entity.ContentID = null;
            entity.CultureID = _applicationContextAccessor.Current.CurrentCulture.CultureID;
            entity.CultureContents = null;
            return View("Create", entity);
        }
        [HttpPost]
        [DefaultAuthorize(Policy = "Video_Manage")]
        public IActionResult Copy(VideoEntity entity, CultureFlag cultureFlag)
        {
            // Copy reuses the Create post logic. When that returns a view (invalid model or
            // service error), the view name is forced to "Create", because an unnamed view would
            // otherwise resolve to this action's name, "Copy".
            var result = Create(entity, cultureFlag);
            if (result is ViewResult)
            {
                (result as ViewResult).ViewName = "Create";
            }
            return result;
        }
        #endregion

        [HttpPost]
        [DefaultAuthorize(Policy = "Video_View")]
        public override IActionResult GetList(DataTableOption query)
        {
            // An equality condition on CultureID is appended before the base list runs, so only
            // rows in the current culture are returned.
            query.AppendCondition("CultureID", _applicationContextAccessor.Current.CurrentCulture.CultureID.ToString(), Operators.Equal);
            return base.GetList(query);
        }
        protected override Expression<Func<VideoEntity, bool>> CreateGetListExpression(DataTableOption query)
        {
            // A search value on the "VideoTypeIDs" column is parsed as an int and then cleared, so
            // the generic expression does not apply it to that column. The value instead becomes a
            // VideoTypes.Any(ID == id) clause. Zero means no type filter, the last matching column
            // wins, and a non-numeric value makes int.Parse throw.
            int videoTypeID = 0;
            foreach (var item in query.Columns)
            {
                if (item.Search.Value.IsNotNullAndWhiteSpace() && item.Data.Equals("VideoTypeIDs", StringComparison.OrdinalIgnoreCase))
                {
                    videoTypeID = int.Parse(item.Search.Value);
                    item.Search.Value = null;
                }
            }
            if (videoTypeID == 0)
            {
                return query.AsExpression<VideoEntity>();
            }
            return query.AsExpression<VideoEntity>().AndAlso(m => m.VideoTypes.Any(n => n.ID == videoTypeID));
        }
        protected override IList<VideoEntity> FulfillListResults(IList<VideoEntity> entities)
        {
            // Relations for every ContentID on the page are fetched in one call and then matched
            // per entity in memory. For example, relations (VideoId "3", VideoTypeId "5") and
            // ("3", "8") give the entity with ContentID "3" the VideoTypeIDs [5, 8].
            var videoIds = entities.Select(m => m.ContentID);
            var videoRelations = _videoTypeRelationService.Get(m => videoIds.Contains(m.VideoId));
            foreach (var item in entities)
            {
                item.VideoTypeIDs = videoRelations.Where(m => m.VideoId == item.ContentID).Select(m => int.Parse(m.VideoTypeId)).ToArray();
            }
            return entities;
        }

        #region Delete

        [DefaultAuthorize(Policy = "Video_Manage")]
        public override IActionResult Delete(int id)
        {
            return base.Delete(id);
        }
        #endregion

        [DefaultAuthorize(Policy = "Video_View")]
        public IActionResult Select()
        {
            return View();
        }
    }
}
