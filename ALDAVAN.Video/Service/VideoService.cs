/*
 * Stores videos on top of the localized base service. Add and Update reject a name already used in
 * the same culture. They raise "-ing" and "-ed" events around the base call, and the "-ed" event
 * fires only when the save has no error. The culture-flagged overloads mark the item published
 * only when the caller asked to publish and holds "Video_Publish". Reads fill extend-field values,
 * and single-video lookups also load VideoTypeIDs through FulfillRelation. Video-type links are
 * rows keyed by ContentID: SaveRelation rewrites all of them and RemoveRelation deletes them.
 * Deletes raise every deleting event first, then remove relations and rows inside one transaction,
 * then raise the deleted events.
 */
using Easy;
using Easy.Constant;
using Easy.Extend;
using Easy.Mvc.Authorize;
using Easy.RepositoryPattern;
using Microsoft.EntityFrameworkCore;
using ALDAVAN.Event;
using ALDAVAN.ExtendField;
using ALDAVAN.MultiLanguage;
using ALDAVAN.Video.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALDAVAN.Video.Service
{
    public class VideoService : LocalizeService<VideoEntity>, IVideoService
    {
        private readonly ILocalize _localize;
        private readonly IExtendFieldValueService _extendFieldValueService;
        private readonly IEventManager _eventManager;
        private readonly IAuthorizer _authorizer;
        private readonly IVideoTypeRelationService _videoTypeRelationService;
        public VideoService(IApplicationContext applicationContext,
            ILocalize localize,
            IExtendFieldValueService extendFieldValueService,
            IAuthorizer authorizer,
            IEventManager eventManager,
            CMSDbContext dbContext,
            IVideoTypeRelationService videoTypeRelationService)
            : base(applicationContext, dbContext)
        {
            _localize = localize;
            _extendFieldValueService = extendFieldValueService;
            _eventManager = eventManager;
            _authorizer = authorizer;
            _videoTypeRelationService = videoTypeRelationService;
        }

        public override ErrorOr<VideoEntity> Add(VideoEntity item)
        {
            // The name check runs only when a name is given, and the count is limited to one
            // culture. Two videos may therefore share a name if their CultureID values differ.
            if (item.Name.IsNotNullAndWhiteSpace())
            {
                if (Count(m => m.Name == item.Name && m.CultureID == item.CultureID) > 0)
                {
                    return new Error("Name", _localize.Get("Name already exists"));
                }
            }
            // The same item instance is passed to the handlers before base.Add, so any change a
            // handler makes to it is saved.
            _eventManager.Trigger("ALDAVAN.Events.OnVideoAdding", item);
            var result = base.Add(item);
            if (result.HasError)
            {
                return result;
            }
            _eventManager.Trigger("ALDAVAN.Events.OnVideoAdded", item);
            return result;
        }

        public override ErrorOr<VideoEntity> Add(VideoEntity item, CultureFlag cultureFlag)
        {
            // The publish request counts only when the authorizer grants "Video_Publish".
            // Otherwise the item keeps whatever IsPublish and PublishDate it arrived with.
            // PublishDate uses local server time.
            if (item.ActionType.HasFlag(ActionType.Publish) && _authorizer.Authorize("Video_Publish"))
            {
                item.IsPublish = true;
                item.PublishDate = DateTime.Now;
            }
            return base.Add(item, cultureFlag);
        }

        public override ErrorOr<VideoEntity> Update(VideoEntity item)
        {
            if (item.Name.IsNotNullAndWhiteSpace())
            {
                // m.ID != item.ID leaves the record itself out of the count, so saving a video
                // without renaming it does not collide with its own row.
                if (Count(m => m.Name == item.Name && m.ID != item.ID && m.CultureID == item.CultureID) > 0)
                {
                    return new Error("Name", _localize.Get("Name already exists"));
                }
            }
            _eventManager.Trigger("ALDAVAN.Events.OnVideoUpdating", item);
            var result = base.Update(item);
            if (result.HasError)
            {
                return result;
            }
            _eventManager.Trigger("ALDAVAN.Events.OnVideoUpdated", item);
            return result;
        }
        public override ErrorOr<VideoEntity> Update(VideoEntity item, CultureFlag cultureFlag)
        {
            if (item.ActionType.HasFlag(ActionType.Publish) && _authorizer.Authorize("Video_Publish"))
            {
                item.IsPublish = true;
                item.PublishDate = DateTime.Now;
            }
            return base.Update(item, cultureFlag);
        }

        public override IList<VideoEntity> Get(System.Linq.Expressions.Expression<Func<VideoEntity, bool>> filter)
        {
            // Get fills extend values for every returned entity but does not load VideoTypeIDs.
            // Only FulfillRelation sets those.
            IList<VideoEntity> result = base.Get(filter);
            _extendFieldValueService.FillExtendValue(result);
            return result;
        }

        public override IList<VideoEntity> Get(System.Linq.Expressions.Expression<Func<VideoEntity, bool>> filter, Pagination pagination)
        {
            IList<VideoEntity> result = base.Get(filter, pagination);
            _extendFieldValueService.FillExtendValue(result);
            return result;
        }
        public VideoEntity GetByName(string name, int cultureId)
        {
            // FirstOrDefault gives null when no video matches. FulfillRelation passes that null
            // straight back.
            var result = Get(m => m.Name == name && m.CultureID == cultureId).FirstOrDefault();
            FulfillRelation(result);
            return result;
        }
        public VideoEntity GetNext(VideoEntity video)
        {
            // The next video has the same culture, is published, shares at least one type with the
            // given video and has a strictly later PublishDate. This needs video.VideoTypeIDs to
            // be filled; an empty array matches nothing. Example: the current video is dated 9:00,
            // and others are ID 5 at 10:00 and ID 3 at 11:00. Ascending order picks ID 5.
            var result = CurrentDbSet.Where(m => m.CultureID == video.CultureID && m.IsPublish && m.VideoTypes.Any(t => video.VideoTypeIDs.Contains(t.ID)) && m.PublishDate > video.PublishDate && m.ID != video.ID)
                .OrderBy(m => m.PublishDate)
                .ThenBy(m => m.ID)
                .FirstOrDefault();
            FulfillRelation(result);
            return result;
        }

        public VideoEntity GetPrev(VideoEntity video)
        {
            // This mirrors GetNext. Descending order with a strictly earlier PublishDate returns
            // the closest earlier video, and ID breaks ties.
            var result = CurrentDbSet.Where(m => m.CultureID == video.CultureID && m.IsPublish && m.VideoTypes.Any(t => video.VideoTypeIDs.Contains(t.ID)) && m.PublishDate < video.PublishDate && m.ID != video.ID)
                .OrderByDescending(m => m.PublishDate)
                .ThenByDescending(m => m.ID)
                .FirstOrDefault();
            FulfillRelation(result);
            return result;
        }

        public void IncreaseCount(VideoEntity video)
        {
            // A null Counter counts as 0, so the first view stores 1.
            video.Counter = video.Counter.GetValueOrDefault() + 1;
            // Attaching the entity and flagging only Counter as modified makes SaveChanges write
            // just that column. Other in-memory changes on the video are not saved.
            DbContext.Attach(video);
            DbContext.Entry(video).Property(x => x.Counter).IsModified = true;
            DbContext.SaveChanges();
        }

        public void Publish(int ID)
        {
            Publish(Get(ID));
        }

        public void Publish(VideoEntity video)
        {
            video.IsPublish = true;
            video.PublishDate = DateTime.Now;
            // Only videos that are already stored (ID > 0) are saved and raise the published
            // event. For a new video, only the in-memory flags change. base.Update skips this
            // class's name check and its updating events.
            if (video.ID > 0)
            {
                base.Update(video);
                _eventManager.Trigger("ALDAVAN.Events.OnVideoPublished", video);
            }
        }

        public VideoEntity GetLatestPublished(int cultureId)
        {
            // "Latest" here means the highest ID among active, published videos of the culture,
            // not the latest PublishDate.
            return FulfillRelation(this.Get()
                .Where(m => m.CultureID == cultureId && m.Status == (int)RecordStatus.Active && m.IsPublish)
                .OrderByDescending(m => m.ID)
                .Take(1)
                .FirstOrDefault());
        }
        public ErrorOr<VideoEntity> UpdateKeywords(Keywords keywords)
        {
            // If no video has keywords.ID, result stays null and an empty ErrorOr is returned. The
            // caller therefore sees no error even though nothing was updated.
            ErrorOr<VideoEntity> result = null;
            var video = Get(keywords.ID);
            if (video != null)
            {
                // The keywords Url becomes the video Name. base.Update is used, so the
                // same-culture name check in this class's Update does not run.
                video.Name = keywords.Url;
                video.Title = keywords.Title;
                video.MetaKeyWords = keywords.MetaKeyWords;
                video.MetaDescription = keywords.MetaDescription;
                result = base.Update(video);
            }
            return result ?? new ErrorOr<VideoEntity>();
        }

        public override void Remove(VideoEntity item)
        {
            _eventManager.Trigger("ALDAVAN.Events.OnVideoDeleting", item);
            base.Remove(item);
            _eventManager.Trigger("ALDAVAN.Events.OnVideoDeleted", item);
        }

        public override void Remove(System.Linq.Expressions.Expression<Func<VideoEntity, bool>> filter)
        {
            // Removing by filter goes through RemoveRange, so the events and relation cleanup
            // apply to each matched video.
            RemoveRange(Get(filter).ToArray());
        }

        public override void RemoveRange(params VideoEntity[] items)
        {
            // Every deleting event is raised before the transaction starts. Relation cleanup and
            // row removal then share one transaction, and deleted events are raised only after the
            // BeginTransaction call returns.
            items.Each(item =>
            {
                _eventManager.Trigger("ALDAVAN.Events.OnVideoDeleting", item);
            });
            BeginTransaction(() =>
            {
                foreach (var item in items)
                {
                    RemoveRelation(item);
                }
                base.RemoveRange(items);
            });
            items.Each(item =>
            {
                _eventManager.Trigger("ALDAVAN.Events.OnVideoDeleted", item);
            });
        }
        #region private methods
        protected override ErrorOr<VideoEntity> Validate(VideoEntity item)
        {
            // Either VideoUrl or VideoCode must be set, and an empty string counts as missing.
            // This check runs before the base validation.
            if (string.IsNullOrEmpty(item.VideoUrl) && string.IsNullOrEmpty(item.VideoCode))
            {
                return new Error("VideoUrl", _localize.Get("Please upload video or input video code"));
            }
            return base.Validate(item);
        }
        protected override void SaveRelation(VideoEntity item)
        {
            base.SaveRelation(item);
            // Existing type links for this ContentID are deleted before new ones are added. The
            // stored set therefore always equals the current VideoTypeIDs, and null leaves the
            // video with no links.
            _videoTypeRelationService.RemoveByVideo(item.ContentID);
            // Type IDs are stored as strings. FulfillRelation parses them back with int.Parse.
            var relations = item.VideoTypeIDs?.Select(t => new VideoTypeRelation { VideoId = item.ContentID, VideoTypeId = t.ToString() }).ToArray();
            if (relations != null)
            {
                _videoTypeRelationService.AddRange(relations);
            }
            _extendFieldValueService.SaveExtendValue(item);
        }

        protected override VideoEntity FulfillRelation(VideoEntity video)
        {
            if (video == null)
            {
                return null;
            }
            base.FulfillRelation(video);
            // int.Parse reverses the ToString done in SaveRelation, turning stored "7" back into
            // 7.
            video.VideoTypeIDs = _videoTypeRelationService.Get(m => m.VideoId == video.ContentID).Select(m => int.Parse(m.VideoTypeId)).ToArray();
            _extendFieldValueService.FillExtendValue(video);
            return video;
        }
        protected override void RemoveRelation(VideoEntity item)
        {
            // Type links are deleted only when ContentID equals the entity's own ID as a string.
            // Otherwise the links under that ContentID are kept. Extend values are removed in
            // either case.
            if (item.ContentID == item.ID.ToString())
            {
                _videoTypeRelationService.RemoveByVideo(item.ContentID);
            }
            
            _extendFieldValueService.RemoveExtendValue(item);
        }
        #endregion

    }
}
