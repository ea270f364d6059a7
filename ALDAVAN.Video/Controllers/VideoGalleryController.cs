/*
 * Serves the video gallery admin pages by passing each action on to the generic base controller,
 * with a view or manage policy on each one. The only extra logic is on the Create and Edit posts,
 * which prune gallery entries that name no video before the base save runs.
 */
using Easy.Mvc.Authorize;
using Easy.Mvc.Controllers;
using ALDAVAN.Video.Models;
using ALDAVAN.Video.Service;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;

namespace ALDAVAN.Video.Controllers
{
    /// <summary>
    /// Class-level authorization applies to every action; the per-action policies separate viewing
    /// from managing.
    /// </summary>
    [DefaultAuthorize]
    public class VideoGalleryController : BasicController<VideoGallery, int, IVideoGalleryService>
    {
        /// <summary>
        /// The service is handed to the base class, and the delegated base actions use it for their
        /// reads and writes.
        /// </summary>
        public VideoGalleryController(IVideoGalleryService service)
            : base(service)
        {
        }

        [DefaultAuthorize(Policy = "Video_View")]
        public override IActionResult Index()
        {
            return base.Index();
        }

        #region Create
        [DefaultAuthorize(Policy = "Video_Manage")]
        public override IActionResult Create()
        {
            return base.Create();
        }
        [HttpPost]
        [DefaultAuthorize(Policy = "Video_Manage")]
        public override IActionResult Create(VideoGallery entity)
        {
            // Entries whose Video is null or whose VideoID is null are dropped, so an entry
            // without a chosen video is never stored. For example, three posted entries with one
            // empty Video leave two.
            entity.Videos.RemoveAll(m => m.Video?.VideoID == null);
            return base.Create(entity);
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
        public override IActionResult Edit(VideoGallery entity)
        {
            // The same pruning as Create runs before base.Edit, so the update sees only entries
            // that name a video.
            entity.Videos.RemoveAll(m => m.Video?.VideoID == null);
            return base.Edit(entity);
        }
        #endregion

        /// <summary>
        /// Listing needs only the view policy, the same as Index.
        /// </summary>
        [HttpPost]
        [DefaultAuthorize(Policy = "Video_View")]
        public override IActionResult GetList(DataTableOption query)
        {
            return base.GetList(query);
        }

        [DefaultAuthorize(Policy = "Video_Manage")]
        public override IActionResult Copy(int Id)
        {
            return base.Copy(Id);
        }

        [HttpPost]
        [DefaultAuthorize(Policy = "Video_Manage")]
        public override IActionResult Copy(VideoGallery entity)
        {
            // Unlike Create and Edit, the copy post passes Videos on without removing empty
            // entries.
            return base.Copy(entity);
        }

        #region Delete

        [DefaultAuthorize(Policy = "Video_Manage")]
        public override IActionResult Delete(int id)
        {
            return base.Delete(id);
        }
        #endregion
    }
}
