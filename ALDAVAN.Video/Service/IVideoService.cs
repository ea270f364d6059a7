/*
 * Culture-aware service for videos. It adds lookup by name in a culture, the next and previous
 * video, a view counter, publishing by ID or entity, the latest published video of a culture, and
 * keyword updates that return ErrorOr.
 */
using Easy;
using Easy.Models;
using ALDAVAN.MultiLanguage;
using ALDAVAN.Video.Models;

namespace ALDAVAN.Video.Service
{
    public interface IVideoService : ILocalizeService<VideoEntity>
    {
        VideoEntity GetByName(string name, int cultureId);
        VideoEntity GetNext(VideoEntity video);
        VideoEntity GetPrev(VideoEntity video);
        void IncreaseCount(VideoEntity video);
        void Publish(int ID);
        void Publish(VideoEntity video);
        VideoEntity GetLatestPublished(int cultureId);
        ErrorOr<VideoEntity> UpdateKeywords(Keywords keywords);
    }
}
