/*
 * Exposes video-type operations to an API. Before it creates or updates a type, it checks that any
 * ParentID refers to an existing type. Lookups, deletes and saves are otherwise passed straight to
 * the video type service.
 */
using System.Collections.Generic;
using ALDAVAN.Video.Models;
using Easy;
using Easy.Extend;
using Easy.RepositoryPattern;

namespace ALDAVAN.Video.Service
{
    public class VideoTypeApiService : IVideoTypeApiService
    {
        private readonly IVideoTypeService _videoTypeService;
        public VideoTypeApiService(IVideoTypeService videoTypeService)
        {
            _videoTypeService = videoTypeService;
        }
        public ErrorOr<VideoType> Create(VideoType videoType)
        {
            var result = ValidParentId(videoType);
            if (result.HasError)
            {
                return result;
            }
            return _videoTypeService.Add(videoType);
        }

        /// <summary>
        /// A type without a ParentID passes. A ParentID that Get cannot find adds an error under
        /// "ParentID", and the create or update is not performed.
        /// </summary>
        private ErrorOr<VideoType> ValidParentId(VideoType videoType)
        {
            var result = new ErrorOr<VideoType>();
            if (videoType.ParentID.HasValue)
            {
                if(_videoTypeService.Get(videoType.ParentID.Value) == null)
                {
                    result.AddError("ParentID", "Parent is not exist");
                }
            }
            return result;
        }

        public void Delete(int id)
        {
            _videoTypeService.Remove(id);
        }

        public VideoType Get(int id, int cultureId)
        {
            // The arguments are passed in the other order, as GetByCultureId(cultureId, id).
            return _videoTypeService.GetByCultureId(cultureId, id);
        }

        public VideoType GetByName(string name, int cultureId)
        {
            return _videoTypeService.GetByName(name, cultureId);
        }

        public ErrorOr<VideoType> Update(VideoType videoType)
        {
            var result = ValidParentId(videoType);
            if (result.HasError)
            {
                return result;
            }
            return _videoTypeService.Update(videoType);
        }        
    }
}
