/*
 * One video of table Video in one culture, named by CultureID. VideoListWidgetService selects rows
 * by CultureID, IsPublish, Status and VideoTypes, and orders them by PublishDate and then ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Easy.Models;
using Easy.RepositoryPattern;
using ALDAVAN.MultiLanguage;

namespace ALDAVAN.Video.Models
{
    [DataTable("Video")]
    public class VideoEntity : EditorEntity, ILocalizeEntity, IExtendAbleObject
    {
        [Key]
        public int ID { get; set; }
        public string ContentID { get; set; }
        public int CultureID { get; set; }
        public string Name { get; set; }
        public string VideoUrl { get; set; }
        public string VideoCode { get; set; }
        public string ImageUrl { get; set; }
        public string ImageThumbUrl { get; set; }
        public string MetaKeyWords { get; set; }
        public string MetaDescription { get; set; }
        /// <summary>
        /// Counter is nullable, so a video can hold null here rather than zero.
        /// </summary>
        public int? Counter { get; set; }
        public bool IsPublish { get; set; }
        /// <summary>
        /// PublishDate is nullable. In the list widget's descending sort, ID breaks ties between
        /// equal dates.
        /// </summary>
        public DateTime? PublishDate { get; set; }
        /// <summary>
        /// Properties, CultureContents and VideoTypeIDs are NotMapped, so the table neither stores
        /// nor loads them. They hold only what code assigns.
        /// </summary>
        [NotMapped]
        public ExtendPropertyCollection Properties { get; set; }
        [NotMapped]
        public IList<VideoEntity> CultureContents { get; set; }
        [NotMapped]
        public int[] VideoTypeIDs { get; set; }
        /// <summary>
        /// Read-only view of the types in VideoTypeRelation, for queries (see VideoEntityConfiguration).
        /// </summary>
        public ICollection<VideoType> VideoTypes { get; set; }
    }
}
