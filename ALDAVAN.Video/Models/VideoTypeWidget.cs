/*
 * Defines a video type widget stored in VideoTypeWidget, with unmapped VideoTypeIDs and a
 * TargetPage value. Its metadata requires a selection from the VideoType tree. It offers
 * PartialView as a template dropdown fed by a dictionary source and hides TargetPage.
 */
using Easy.Constant;
using System.Collections.Generic;
using System.Linq.Expressions;
using ALDAVAN.MetaData;
using ALDAVAN.Widget;

namespace ALDAVAN.Video.Models;

[Easy.RepositoryPattern.DataTable("VideoTypeWidget")]
public class VideoTypeWidget : BasicWidget
{
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public int[] VideoTypeIDs { get; set; }
    public string TargetPage { get; set; }
}
class VideoTypeWidgetMetaData : WidgetMetaData<VideoTypeWidget>
{
    protected override void ViewConfigure()
    {
        base.ViewConfigure();
        ViewConfig(m => m.VideoTypeIDs).AsMultipleSelectTree("GetVideoTypeTree", "VideoType").Order(NextOrder()).Required();
        ViewConfig(m => m.PartialView).AsDropDownList().Order(NextOrder()).DataSource(SourceType.Dictionary).AsWidgetTemplateChooser();
        ViewConfig(m => m.TargetPage).AsHidden();
    }
}
