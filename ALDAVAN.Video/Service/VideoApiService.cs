/*
 * Wraps the video service with read checks and write validation for API callers. Get and GetByName
 * look a video up and return null when it is missing, or when it is unpublished and the caller
 * lacks the Video_View permission. Create and Update run the shared type check first and pass the
 * video on to the video service only when that check has no error. Delete and Publish go straight
 * to the video service.
 */
using Easy;
using Easy.Mvc;
using Easy.Mvc.Authorize;
using Easy.RepositoryPattern;
using System.Collections.Generic;
using System.Linq;
using ALDAVAN.Video.Models;

namespace ALDAVAN.Video.Service
{
    public class VideoApiService : IVideoApiService
    {
        private readonly IVideoService _videoService;
        private readonly IVideoTypeService _videoTypeService;
        private readonly IAuthorizer _authorizer;
        public VideoApiService(IVideoService videoService, IAuthorizer authorizer, IVideoTypeService videoTypeService)
        {
            _videoService = videoService;
            _authorizer = authorizer;
            _videoTypeService = videoTypeService;
        }
        /// <summary>
        /// The culture id is passed first to GetByCultureId, then the content id, the reverse of
        /// this method's own parameter order.
        /// </summary>
        public VideoEntity Get(int id, int cultureId)
        {
            var video = _videoService.GetByCultureId(cultureId, id);
            if (video == null)
            {
                return null;
            }
            // Published videos go to anyone; Authorize is consulted only when IsPublish is false.
            if (!video.IsPublish && !_authorizer.Authorize("Video_View"))
            {
                return null;
            }
            return video;
        }

        public VideoEntity GetByName(string name, int cultureId)
        {
            var video = _videoService.GetByName(name, cultureId);
            if (video == null)
            {
                return null;
            }
            if (!video.IsPublish && !_authorizer.Authorize("Video_View"))
            {
                return null;
            }
            return video;
        }
        public ErrorOr<VideoEntity> Create(VideoEntity video)
        {
            var result = ValidVideoType(video);
            if (result.HasError)
            {
                return result;
            }
            return _videoService.Add(video);
        }
        public ErrorOr<VideoEntity> Update(VideoEntity video)
        {
            var result = ValidVideoType(video);
            if (result.HasError)
            {
                return result;
            }
            return _videoService.Update(video);
        }

        /// <summary>
        /// The check passes when at least one stored video type has an ID in VideoTypeIDs, so IDs
        /// [3, 99] with only type 3 stored still pass. An empty list matches nothing and yields the
        /// VideoTypeID error.
        /// </summary>
        private ErrorOr<VideoEntity> ValidVideoType(VideoEntity video)
        {
            if(!_videoTypeService.Get(m=>video.VideoTypeIDs.Contains(m.ID)).Any())
            {
                return new Error("VideoTypeID", "Video type is not exist.");
            }
            return new ErrorOr<VideoEntity>();
        }

        public void Delete(int id)
        {
            _videoService.Remove(id);
        }

        public VideoEntity Publish(int id)
        {
            var video = _videoService.Get(id);
            if (video == null)
            {
                return video;
            }
            _videoService.Publish(video);
            return video;
        }
    }
}
