/*
 * Entity for a content group, stored in table CMS_ContentGroup with integer key ID.
 */
using System.ComponentModel.DataAnnotations;
using Easy.Models;
using Easy.RepositoryPattern;

namespace ALDAVAN.Fluid.Models
{
    [DataTable("CMS_ContentGroup")]
    public class ContentGroup : EditorEntity
    {
        [Key]
        public int ID { get; set; }
    }
}
