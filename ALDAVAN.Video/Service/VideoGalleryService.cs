/*
 * Loads a video gallery and fills in each linked video's title for the current culture. After the
 * base lookup it collects the video IDs of items that have a video. It fetches the matching videos
 * by content ID and culture in one query and copies their titles back onto the items.
 */
using System.Linq;
using Easy;
using Microsoft.EntityFrameworkCore;
using ALDAVAN.Video.Models;
using Easy.RepositoryPattern;

namespace ALDAVAN.Video.Service
{
    public class VideoGalleryService : ServiceBase<VideoGallery>, IVideoGalleryService
    {
        private readonly IVideoService _videoService;
        public VideoGalleryService(Easy.IApplicationContext applicationContext,CMSDbContext dbContext,IVideoService videoService)
            : base(applicationContext,dbContext)
        {
            _videoService = videoService;
        }

        public override VideoGallery Get(params object[] primaryKey)
        {
            var result = base.Get(primaryKey);
            if (result != null)
            {
                var videoIds = result.Videos.Where(m => m.Video != null).Select(m => m.Video.VideoID.ToString()).ToArray();
                if (videoIds.Length > 0)
                {
                    int cultureId = ApplicationContext.Current().CurrentCulture.CultureID;
                    var videos = _videoService.Get(m => videoIds.Contains(m.ContentID) && m.CultureID == cultureId);
                    foreach (var item in result.Videos.Where(m => m.Video != null))
                    {
                        // VideoID is compared as a string because ContentID holds the id as text;
                        // an item with no video in this culture gets a null title.
                        item.Video.Title = videos.FirstOrDefault(m => m.ContentID == item.Video.VideoID.ToString())?.Title;
                    }
                }
            }
            return result;
        }
    }
}
