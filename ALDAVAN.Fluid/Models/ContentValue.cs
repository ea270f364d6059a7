using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Easy.Models;
using Easy.RepositoryPattern;
using ALDAVAN.MultiLanguage;

namespace ALDAVAN.Fluid.Models
{
    /// <summary>
    /// A content entry of a content type in one culture, found by its URL. Its field values are
    /// kept as JSON in Content.
    /// </summary>
    [DataTable("CMS_ContentValue")]
    public class ContentValue : EditorEntity, ILocalizeEntity, IExtendAbleObject
    {
        [Key]
        public int ID { get; set; }
        public string ContentID { get; set; }
        public int CultureID { get; set; }
        public int ContentTypeID { get; set; }
        public string Url { get; set; }
        public string Content { get; set; }
        [NotMapped]
        public ExtendPropertyCollection Properties { get; set; }

        public void SerializeProperties()
        {
            if (Properties != null)
            {
                Content = Properties.Serialize();
            }
        }
    }
}
