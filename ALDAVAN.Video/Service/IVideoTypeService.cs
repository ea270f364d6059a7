/*
 * Culture-aware service for video types. It adds lookup by name within a culture and Move, which
 * reparents a type and reorders its siblings.
 */
using ALDAVAN.MultiLanguage;
using ALDAVAN.Video.Models;

namespace ALDAVAN.Video.Service
{
    public interface IVideoTypeService : ILocalizeService<VideoType>
    {
        VideoType GetByName(string name, int cultureId);
        void Move(int id, int parentId, int position);
    }
}
