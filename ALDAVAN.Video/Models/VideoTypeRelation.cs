using Easy.RepositoryPattern;

namespace ALDAVAN.Video.Models
{
    /// <summary>
    /// Link of a video (by ContentID) to a video type (its ID as text).
    /// </summary>
    [DataTable("VideoTypeRelation")]
    public class VideoTypeRelation
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int ID { get; set; }
        public string VideoId { get; set; }
        public string VideoTypeId { get; set; }
    }
}
