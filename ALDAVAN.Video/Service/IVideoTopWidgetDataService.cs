/*
 * IService operations for VideoTopWidget records, plus UpdateDetailPageUrl taking an old and a new
 * URL.
 */
using Easy.RepositoryPattern;
using ALDAVAN.Video.Models;

namespace ALDAVAN.Video.Service
{
    public interface IVideoTopWidgetDataService : IService<VideoTopWidget>
    {
        void UpdateDetailPageUrl(string oldUrl, string newUrl);
    }
}
