/*
 * Defines a widget bound to a single video. Its metadata requires VideoId and accepts only whole
 * numbers matching ^-?[0-9]+$, so a leading minus is allowed; Title and VideoName are hidden.
 */
using System.Linq.Expressions;
using ALDAVAN.MetaData;
using ALDAVAN.Widget;

namespace ALDAVAN.Video.Models;

public class VideoSpecialDetailWidget : SimpleWidgetBase
{
    public int? VideoId { get; set; }
    public string VideoName { get; set; }
}

class VideoSpecialDetailWidgetMetaData : WidgetMetaData<VideoSpecialDetailWidget>
{
    protected override void ViewConfigure()
    {
        base.ViewConfigure();
        ViewConfig(m => m.Title).AsHidden();
        ViewConfig(m => m.VideoId).AsTextBox().Required().RegularExpression("^-?[0-9]+$");
        ViewConfig(m => m.VideoName).AsHidden();
    }
}
