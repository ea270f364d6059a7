using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Easy.Models;
using Easy.RepositoryPattern;

namespace ALDAVAN.Video.Models
{
    /// <summary>
    /// A gallery keeps its entries in order, stored as JSON in one column (see VideoGalleryConfiguration).
    /// </summary>
    [DataTable("VideoGallery")]
    public class VideoGallery : EditorEntity
    {
        [Key]
        public int ID { get; set; }
        public List<VideoGalleryItem> Videos { get; set; } = new List<VideoGalleryItem>();
    }

    public class VideoGalleryItem
    {
        public int Status { get; set; }
        public GalleryVideo Video { get; set; }
    }

    public class GalleryVideo
    {
        public int? VideoID { get; set; }
        public string Title { get; set; }
    }
}
