/*
 * Stores the rows that link a video to a video type. Both sides are kept as strings, so links can
 * be deleted for one video or for one type at a time.
 */
using Easy;
using Easy.RepositoryPattern;
using Microsoft.EntityFrameworkCore;
using ALDAVAN.Video.Models;

namespace ALDAVAN.Video.Service
{
    public class VideoTypeRelationService : ServiceBase<VideoTypeRelation>, IVideoTypeRelationService
    {
        public VideoTypeRelationService(IApplicationContext applicationContext, CMSDbContext dbContext) : base(applicationContext, dbContext)
        {
        }

        /// <summary>
        /// Every link row whose VideoId matches the given string is deleted. VideoService passes
        /// ContentID here.
        /// </summary>
        public void RemoveByVideo(string videoId)
        {
            Remove(m => m.VideoId == videoId);
        }

        public void RemoveByVideoType(string videoTypeId)
        {
            Remove(m => m.VideoTypeId == videoTypeId);
        }
    }
}
