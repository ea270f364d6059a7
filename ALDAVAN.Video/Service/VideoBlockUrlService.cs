/*
 * Supplies the video detail page URLs for the sitemap's block-URL contract. Each URL from the
 * video URL service becomes an absolute path, and the set keeps one entry per path ignoring letter
 * case, so "/Video/a" and "/video/a" count once.
 */
using System;
using System.Collections.Generic;
using Easy.Helper;
using ALDAVAN.Sitemap.Service;

namespace ALDAVAN.Video.Service
{
    public class VideoBlockUrlService : IBlockUrlService
    {
        private readonly IVideoUrlService _videoUrlService;

        public VideoBlockUrlService(IVideoUrlService videoUrlService)
        {
            _videoUrlService = videoUrlService;
        }

        public HashSet<string> GetAll()
        {
            var urls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var url in _videoUrlService.GetDetailPages())
            {
                var path = Url.ToAbsolutePath(url);
                if (!urls.Contains(path))
                {
                    urls.Add(path);
                }
            }

            return urls;
        }
    }
}
