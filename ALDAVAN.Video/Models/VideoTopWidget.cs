/*
 * Defines the top-videos widget stored in VideoTopWidget, with VideoTypeIDs left unmapped. Its
 * metadata orders the fields as subtitle, type tree, count, more link and detail page. Tops is
 * required and must match ^[1-9]\d*$, so 1 or 12 pass while 0, 05 and negative values fail. Only
 * DetailPageUrl is marked InnerUrl.
 */
using System.Linq.Expressions;
using ALDAVAN.MetaData;
using ALDAVAN.Widget;

namespace ALDAVAN.Video.Models;

[Easy.RepositoryPattern.DataTable("VideoTopWidget")]
public class VideoTopWidget : BasicWidget
{
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public int[] VideoTypeIDs { get; set; }
    public int? Tops { get; set; }

    public string SubTitle { get; set; }
    public string MoreLink { get; set; }
    public string DetailPageUrl { get; set; }
}
class VideoTopWidgetMetaData : WidgetMetaData<VideoTopWidget>
{
    protected override void ViewConfigure()
    {
        base.ViewConfigure();
        ViewConfig(m => m.SubTitle).AsTextBox().Order(NextOrder());
        ViewConfig(m => m.VideoTypeIDs).AsMultipleSelectTree("GetVideoTypeTree", "VideoType").Order(NextOrder()).Required();
        ViewConfig(m => m.Tops).AsTextBox().Order(NextOrder()).RegularExpression(@"^[1-9]\d*$").Required();
        ViewConfig(m => m.MoreLink).AsTextBox().PageSelector().Order(NextOrder());
        ViewConfig(m => m.DetailPageUrl).AsTextBox().PageSelector().InnerUrl().Order(NextOrder());
    }
}
