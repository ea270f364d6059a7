/*
 * Defines a gallery widget that holds a detail page URL and a gallery ID. Its metadata offers the
 * URL through an inner-URL page selector. It also fills the required gallery dropdown from active
 * galleries, keyed by the ID as a string with the title as the text.
 */
using Easy;
using Easy.Constant;
using System.Linq;
using System.Linq.Expressions;
using ALDAVAN.MetaData;
using ALDAVAN.Video.Service;
using ALDAVAN.Widget;

namespace ALDAVAN.Video.Models;

public class VideoGalleryWidget : SimpleWidgetBase
{
    public string DetailPageUrl { get; set; }
    public int VideoGalleryId { get; set; }
}

class VideoGalleryWidgetMetaData : WidgetMetaData<VideoGalleryWidget>
{
    protected override void ViewConfigure()
    {
        base.ViewConfigure();
        ViewConfig(m => m.DetailPageUrl).AsTextBox().PageSelector().InnerUrl().Order(NextOrder());
        ViewConfig(m => m.VideoGalleryId).AsDropDownList().Order(NextOrder()).Required()
            .DataSource(() => ServiceLocator.GetService<IVideoGalleryService>().Get(m => m.Status == (int)RecordStatus.Active).ToDictionary(m => m.ID.ToString(), m => m.Title));
    }
}
