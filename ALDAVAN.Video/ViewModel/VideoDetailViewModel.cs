/*
 * Holds the video shown in the detail view, together with the previous and next videos.
 */
using ALDAVAN.Video.Models;

namespace ALDAVAN.Video.ViewModel
{
    public class VideoDetailViewModel
    {
        public VideoEntity Current { get; set; }
        public VideoEntity Prev { get; set; }
        public VideoEntity Next { get; set; }
    }
}
