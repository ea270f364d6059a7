using System.ComponentModel.DataAnnotations;
using Easy.Models;
using Easy.RepositoryPattern;

namespace ALDAVAN.Fluid.Models
{
    /// <summary>
    /// Liquid text, compiled under "FluidView-{ID}", the name a widget part gives as its PartialView.
    /// ApplyTo is the view the template stands in for (the widget's own view when made online).
    /// </summary>
    [DataTable("CMS_ContentTemplate")]
    public class ContentTemplate : EditorEntity
    {
        [Key]
        public int ID { get; set; }
        public string Template { get; set; }
        public string ApplyTo { get; set; }
    }
}
