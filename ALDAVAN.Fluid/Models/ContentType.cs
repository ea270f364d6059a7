using System.ComponentModel.DataAnnotations;
using Easy.Models;
using Easy.RepositoryPattern;

namespace ALDAVAN.Fluid.Models
{
    /// <summary>
    /// A kind of content: its fields are the ExtendPropertyCollection kept as JSON in ContentSchema.
    /// </summary>
    [DataTable("CMS_ContentType")]
    public class ContentType : EditorEntity
    {
        [Key]
        public int ID { get; set; }
        public string ContentSchema { get; set; }
    }
}
