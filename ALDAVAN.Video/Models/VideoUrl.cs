/*
 * Pairs a video with one URL; GetAllPublicUrls of IVideoUrlService returns these pairs.
 */
namespace ALDAVAN.Video.Models
{
    public class VideoUrl
    {
        public string Url { get; set; }
        public VideoEntity Video { get; set; }
    }
}
