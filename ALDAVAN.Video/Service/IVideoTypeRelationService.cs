/*
 * IService operations on VideoTypeRelation, plus removal of every relation of one video or one
 * type. Both IDs are passed as strings.
 */
using Easy.RepositoryPattern;
using ALDAVAN.Video.Models;

namespace ALDAVAN.Video.Service
{
    public interface IVideoTypeRelationService : IService<VideoTypeRelation>
    {
        void RemoveByVideo(string videoId);
        void RemoveByVideoType(string videoTypeId);
    }
}
