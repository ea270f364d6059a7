/*
 * Gives VideoGallery records the generic IService operations and declares none of its own.
 */
using Easy.RepositoryPattern;
using ALDAVAN.Video.Models;

namespace ALDAVAN.Video.Service
{
    public interface IVideoGalleryService : IService<VideoGallery>
    {
    }
}
