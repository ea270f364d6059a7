/*
 * Contract that gives every public video URL, the detail pages, and the public URLs of one video,
 * found either by ID or by entity.
 */
using System.Collections.Generic;
using ALDAVAN.Video.Models;

namespace ALDAVAN.Video.Service
{
    public interface IVideoUrlService
    {
        IEnumerable<VideoUrl> GetAllPublicUrls();
        string[] GetDetailPages();
        string[] GetPublicUrl(int ID);
        string[] GetPublicUrl(VideoEntity video);
    }
}
