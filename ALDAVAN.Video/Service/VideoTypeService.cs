/*
 * Culture-aware service for video types. GetByName finds a type by name within one culture. Move
 * reparents a type and renumbers its new sibling list. Removing a type also removes its links to
 * videos through IVideoTypeRelationService.
 */
using System;
using System.Linq;
using Easy;
using ALDAVAN.MultiLanguage;
using ALDAVAN.Video.Models;

namespace ALDAVAN.Video.Service
{
    public class VideoTypeService : LocalizeService<VideoType>, IVideoTypeService
    {
        private readonly IVideoTypeRelationService _videoTypeRelationService;
        public VideoTypeService(IApplicationContext applicationContext, CMSDbContext dbContext, IVideoTypeRelationService videoTypeRelationService)
            : base(applicationContext, dbContext)
        {
            _videoTypeRelationService = videoTypeRelationService;
        }

        public VideoType GetByName(string name, int cultureId)
        {
            // Gives null when no type matches. If two types in a culture share a name, the first
            // one returned wins.
            return Get(m => m.Name == name && m.CultureID == cultureId).FirstOrDefault();
        }

        /// <summary>
        /// Puts the type under parentId at the given position among its siblings and renumbers their DisplayOrder.
        /// </summary>
        public void Move(int id, int parentId, int position)
        {
            var item = Get(id);
            // An unknown id throws before anything is changed.
            if (item == null)
            {
                throw new Exception("Video type is not exist");
            }
            // Reads the new parent's children in the moved type's own culture, in their current
            // display order, leaving out the moved type itself.
            var siblings = Get(m => m.ParentID == parentId && m.CultureID == item.CultureID && m.ID != id)
                .OrderBy(m => m.DisplayOrder ?? m.ID).ToList();
            item.ParentID = parentId;
            // Position is clamped to the list. With three siblings, position 7 appends the type as
            // fourth and -2 puts it first.
            siblings.Insert(Math.Max(0, Math.Min(position, siblings.Count)), item);
            // Every sibling is renumbered from 1 to n, so gaps and nulls disappear. For example,
            // inserting at position 1 among orders 1, 5, 9 gives 1, then the moved type at 2, then
            // 3 and 4.
            for (int i = 0; i < siblings.Count; i++)
            {
                siblings[i].DisplayOrder = i + 1;
            }
            // The moved type and its new siblings are saved in one UpdateRange call. Children of
            // the old parent keep their DisplayOrder values, gaps included.
            UpdateRange(siblings.ToArray());
        }

        protected override void RemoveRelation(VideoType item)
        {
            // Runs the base removal first, then removes every video link to this type by its ID,
            // passed as a string.
            base.RemoveRelation(item);
            _videoTypeRelationService.RemoveByVideoType(item.ID.ToString());
        }
    }
}
