/*
 * Defines the stored video detail widget, mapped to the VideoDetailWidget table, with a
 * CustomerClass value; its metadata hides both Title and CustomerClass.
 */
using System.Linq.Expressions;
using ALDAVAN.MetaData;
using ALDAVAN.Widget;

namespace ALDAVAN.Video.Models;

[Easy.RepositoryPattern.DataTable("VideoDetailWidget")]
public class VideoDetailWidget : BasicWidget
{
    public string CustomerClass { get; set; }
}

class VideoDetailWidgetMetaData : WidgetMetaData<VideoDetailWidget>
{
    protected override void ViewConfigure()
    {
        base.ViewConfigure();
        ViewConfig(m => m.Title).AsHidden();
        ViewConfig(m => m.CustomerClass).AsHidden();
    }
}
