/*
 * IService operations for VideoListWidget records, plus UpdateDetailPageUrl taking an old and a
 * new URL.
 */
using Easy.RepositoryPattern;
using ALDAVAN.Video.Models;

namespace ALDAVAN.Video.Service
{
    public interface IVideoListWidgetDataService : IService<VideoListWidget>
    {
        void UpdateDetailPageUrl(string oldUrl, string newUrl);
    }
}
