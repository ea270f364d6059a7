/*
 * Defines the video list widget stored in the VideoListWidget table; VideoTypeIDs is not mapped to
 * a column. The metadata hides Title, makes a selection from the VideoType tree required, adds a
 * detail page selector and an IsPageable checkbox, and limits PageSize to the range 1 to 50.
 */
using System;
using System.Linq.Expressions;
using ALDAVAN.MetaData;
using ALDAVAN.Widget;

namespace ALDAVAN.Video.Models;

[Easy.RepositoryPattern.DataTable("VideoListWidget")]
public class VideoListWidget : BasicWidget
{
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public int[] VideoTypeIDs { get; set; }
    public string DetailPageUrl { get; set; }
    public bool IsPageable { get; set; }
    public int? PageSize { get; set; }
}
class VideoListWidgetMeta : WidgetMetaData<VideoListWidget>
{
    protected override void ViewConfigure()
    {
        base.ViewConfigure();
        ViewConfig(m => m.Title).AsHidden();
        ViewConfig(m => m.VideoTypeIDs).AsMultipleSelectTree("GetVideoTypeTree", "VideoType").Order(NextOrder()).Required();
        ViewConfig(m => m.DetailPageUrl).AsTextBox().PageSelector().InnerUrl().Order(NextOrder());
        ViewConfig(m => m.IsPageable).AsCheckBox().Order(NextOrder());
        ViewConfig(m => m.PageSize).AsTextBox().Order(NextOrder()).Range(1, 50);
    }
}
