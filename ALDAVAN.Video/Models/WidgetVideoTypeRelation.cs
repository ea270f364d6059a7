using Easy.RepositoryPattern;

namespace ALDAVAN.Video.Models
{
    /// <summary>
    /// The video types chosen for a list, top or type widget.
    /// </summary>
    [DataTable("WidgetVideoTypeRelation")]
    public class WidgetVideoTypeRelation
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int ID { get; set; }
        public string WidgetId { get; set; }
        public int VideoTypeId { get; set; }
    }
}
