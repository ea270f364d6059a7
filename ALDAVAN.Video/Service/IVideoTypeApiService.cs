/*
 * Contract for reading video types by ID or by name within a culture, and for creating, updating
 * and deleting them, with errors returned through ErrorOr.
 */
using Easy;
using ALDAVAN.Video.Models;

namespace ALDAVAN.Video.Service
{
    public interface IVideoTypeApiService
    {
        VideoType Get(int id, int cultureId);
        VideoType GetByName(string name, int cultureId);
        ErrorOr<VideoType> Create(VideoType videoType);
        ErrorOr<VideoType> Update(VideoType videoType);
        void Delete(int id);
    }
}
