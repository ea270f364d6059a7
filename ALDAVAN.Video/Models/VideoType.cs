/*
 * One video type of table VideoType in one culture. ParentID places it under another type, and
 * DisplayOrder orders it among its siblings, with ID used when DisplayOrder is null in every sort
 * shown.
 */
using System.ComponentModel.DataAnnotations;
using Easy.Models;
using Easy.RepositoryPattern;
using ALDAVAN.MultiLanguage;

namespace ALDAVAN.Video.Models
{
    [DataTable("VideoType")]
    public class VideoType : EditorEntity, ILocalizeEntity
    {
        [Key]
        public int ID { get; set; }
        public string ContentID { get; set; }
        public int CultureID { get; set; }
        public string Name { get; set; }
        public int? ParentID { get; set; }
        public int? DisplayOrder { get; set; }
    }
}
