using System.ComponentModel.DataAnnotations;
using Easy.RepositoryPattern;

namespace ALDAVAN.Fluid.Models
{
    /// <summary>
    /// The stored settings of a Fluid content list widget (ID is the widget's ID): the page that
    /// shows an entry of the list.
    /// </summary>
    [DataTable("CMS_FluidContentListWidget")]
    public class FluidContentListWidgetData
    {
        [Key]
        public string ID { get; set; }
        public string DetailPageUrl { get; set; }
    }
}
