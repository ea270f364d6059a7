using Easy;
using Easy.Extend;
using Microsoft.AspNetCore.Routing;
using ALDAVAN.Video.Models;
using ALDAVAN.Video.Service;

namespace ALDAVAN.Video
{
    /// <summary>
    /// What a detail page's URL names: the page's path ("path") followed by "post-{id}.html" or
    /// "{name}.html" ("html"), as the page pipeline sets them.
    /// </summary>
    public static class RouteDataExtend
    {
        const string VideoKey = "video";
        const string VideoUrlKey = "videoUrl";

        public static string GetPath(this RouteData routeData)
        {
            return routeData.Values["path"]?.ToString().TrimEnd('/');
        }

        /// <summary>
        /// The video's ID; a "{name}.html" is looked up in the current culture and the video kept on
        /// the route data. 0 when the URL names no video, -1 for a name that no video has.
        /// </summary>
        public static int GetPost(this RouteData routeData)
        {
            var html = routeData.Values["html"]?.ToString();
            if (html.IsNullOrEmpty())
            {
                return 0;
            }
            var name = html.Substring(0, html.Length - ".html".Length);
            if (name.StartsWith("post-") && int.TryParse(name.Substring("post-".Length), out int id))
            {
                return id;
            }
            var cultureId = ServiceLocator.GetService<IApplicationContextAccessor>().Current.CurrentCulture.CultureID;
            var video = ServiceLocator.GetService<IVideoService>().GetByName(name, cultureId);
            if (video == null)
            {
                return -1;
            }
            routeData.Values[VideoKey] = video;
            routeData.Values[VideoUrlKey] = name;
            return video.ID;
        }

        public static VideoEntity GetVideo(this RouteData routeData, int id)
        {
            var video = routeData.Values[VideoKey] as VideoEntity;
            return video != null && video.ID == id ? video : null;
        }

        /// <summary>The name the URL used, empty when it used "post-{id}".</summary>
        public static string GetVideoUrl(this RouteData routeData)
        {
            return routeData.Values[VideoUrlKey]?.ToString();
        }
    }
}
