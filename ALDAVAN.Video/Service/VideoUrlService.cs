/*
 * Builds public detail-page URLs for videos from the detail pages set on video list widgets and
 * the video types linked to those widgets. GetAllPublicUrls walks every widget and its types
 * forward to enumerate URLs, while GetPublicUrl works back from one video's types to the widgets
 * that show it. Both use the same file-name rule. When the culture setting uses URL codes, both
 * insert the video's culture code after "~/".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Easy.Constant;
using Easy.Extend;
using Easy.Helper;
using ALDAVAN.MultiLanguage;
using ALDAVAN.Video.Models;
using ALDAVAN.Widget;

namespace ALDAVAN.Video.Service;

public class VideoUrlService : IVideoUrlService
{
    private readonly IVideoService _videoService;
    private readonly IVideoListWidgetDataService _videoListWidgetDataService;
    private readonly IVideoTypeService _videoTypeService;
    private readonly ICultureService _cultureService;
    private readonly CMSApplicationContext _cmsApplicationContext;
    private readonly IWidgetVideoTypeRelationService _widgetVideoTypeRelationService;

    public VideoUrlService(IVideoService videoService,
        IVideoListWidgetDataService videoListWidgetDataService,
        IVideoTypeService videoTypeService,
        MultiLanguage.ICultureService cultureService,
        IApplicationContextAccessor applicationContextAccessor,
        IWidgetVideoTypeRelationService widgetVideoTypeRelationService)
    {
        _videoService = videoService;
        _videoListWidgetDataService = videoListWidgetDataService;
        _videoTypeService = videoTypeService;
        _cultureService = cultureService;
        // The context is read once here, so the culture settings come from whichever context was
        // current when the service was built.
        _cmsApplicationContext = applicationContextAccessor.Current;
        _widgetVideoTypeRelationService = widgetVideoTypeRelationService;
    }

    public IEnumerable<VideoUrl> GetAllPublicUrls()
    {
        // Keys are "DetailPageUrl-typeId", compared without regard to case, so widgets sharing a
        // page and type emit that pair only once per enumeration.
        HashSet<string> executed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var cultures = _cultureService.GetActiveCulture();
        foreach (var widget in _videoListWidgetDataService.Get().ToList())
        {
            if (widget.DetailPageUrl.IsNullOrEmpty()) continue;
            foreach (var typeId in _widgetVideoTypeRelationService.GetVideoTypesByWidgetID(widget.ID).ToList())
            {
                if (!executed.Add(widget.DetailPageUrl + "-" + typeId)) continue;
                // Only active, published videos tagged with this type are listed.
                var videos = _videoService.Get(m => m.Status == (int)RecordStatus.Active && m.IsPublish && m.VideoTypes.Any(t => t.ID == typeId));
                foreach (var video in videos)
                {
                    // Blank names fall back to post-{ID}, so video 42 becomes post-42.html.
                    var videoName = video.Name.IsNullOrWhiteSpace() ? $"post-{video.ID}" : video.Name;
                    if (_cmsApplicationContext.CultureSetting.UseUrlCode())
                    {
                        // Videos whose culture is not active yield no URL. For example, the
                        // virtual path ~/videos with UrlCode en and name intro gives
                        // ~/en/videos/intro.html.
                        var culture = cultures.FirstOrDefault(m => m.CultureID == video.CultureID);
                        if (culture != null)
                        {
                            yield return new VideoUrl
                            {
                                Url = widget.DetailPageUrl.ToVirtualPath().Replace("~/", $"~/{culture.UrlCode}/") + "/" + videoName + ".html",
                                Video = video
                            };
                        }
                    }
                    else
                    {
                        // Without URL codes, videos from cultures other than the current one are
                        // skipped.
                        if (video.CultureID == _cmsApplicationContext.CurrentCulture.CultureID)
                        {
                            yield return new VideoUrl
                            {
                                Url = (widget.DetailPageUrl + "/" + videoName + ".html").ToVirtualPath(),
                                Video = video
                            };
                        }
                    }
                }
            }
        }
    }

    public string[] GetDetailPages()
    {
        // Only null detail URLs are filtered out, and duplicates are removed after conversion to
        // virtual paths.
        return _videoListWidgetDataService.Get(m => m.DetailPageUrl != null).Select(m => m.DetailPageUrl.ToVirtualPath()).Distinct().ToArray();
    }

    public string[] GetPublicUrl(int ID)
    {
        var video = _videoService.Get(ID);
        if (video == null)
        {
            // An unknown ID returns null, not an empty array.
            return null;
        }

        return GetPublicUrl(video);
    }

    public string[] GetPublicUrl(VideoEntity video)
    {
        // A video with no types has no list widget to appear under, so null is returned.
        if (video.VideoTypeIDs == null || video.VideoTypeIDs.Length == 0)
        {
            return null;
        }

        // Widget IDs come from the widget-to-type relation for any of the video's types. If no
        // widget matches, the result is an empty array.
        var widgetIds = _widgetVideoTypeRelationService.Get(m => video.VideoTypeIDs.Contains(m.VideoTypeId)).Select(m => m.WidgetId);
        // Widgets without a detail page have nowhere to link to, so they are left out.
        var urls = _videoListWidgetDataService.Get(m => widgetIds.Contains(m.ID) && !string.IsNullOrEmpty(m.DetailPageUrl)).Select(m => m.DetailPageUrl).Distinct().ToArray();
        var name = video.Name.IsNullOrWhiteSpace() ? $"post-{video.ID}" : video.Name;
        var cultureCode = _cultureService.Get(video.CultureID).UrlCode;
        // Each distinct detail URL is rewritten in place. Unlike GetAllPublicUrls, nothing is
        // filtered by culture when URL codes are off.
        for (int i = 0; i < urls.Length; i++)
        {
            if (_cmsApplicationContext.CultureSetting.UseUrlCode())
            {
                urls[i] = urls[i].ToVirtualPath().Replace("~/", $"~/{cultureCode}/") + "/" + name + ".html";
            }
            else
            {
                urls[i] = (urls[i] + "/" + name + ".html").ToVirtualPath();
            }
        }

        return urls;
    }
}
