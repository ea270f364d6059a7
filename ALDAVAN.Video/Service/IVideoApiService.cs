/*
 * Contract for reading videos by ID or by name within a culture, and for creating, updating,
 * deleting and publishing them. Create and Update report problems through ErrorOr.
 */
using Easy;
using ALDAVAN.Video.Models;

namespace ALDAVAN.Video.Service
{
    public interface IVideoApiService
    {
        VideoEntity Get(int id, int cultureId);
        VideoEntity GetByName(string name, int cultureId);
        ErrorOr<VideoEntity> Create(VideoEntity video);
        ErrorOr<VideoEntity> Update(VideoEntity video);
        void Delete(int id);
        VideoEntity Publish(int id);
    }
}
