/*
 * View models that pair each video widget with the data its view renders.
 */
using System.Collections.Generic;
using Easy.RepositoryPattern;
using ALDAVAN.Video.Models;

namespace ALDAVAN.Video.ViewModel
{
    public class VideoTopWidgetViewModel
    {
        public VideoTopWidget Widget { get; set; }
        public IEnumerable<VideoEntity> Videos { get; set; }
    }

    public class VideoGalleryWidgetViewModel
    {
        public VideoGalleryWidget Widget { get; set; }
        public IEnumerable<VideoEntity> Videos { get; set; }
    }

    public class VideoListWidgetViewModel
    {
        public VideoListWidget Widget { get; set; }
        /// <summary>
        /// VideoListWidgetService fills this with one page when the widget is pageable, otherwise
        /// with every match.
        /// </summary>
        public IList<VideoEntity> Videos { get; set; }
        /// <summary>
        /// Set only when the widget is pageable; otherwise it stays null.
        /// </summary>
        public Pagination Pagination { get; set; }
    }

    public class VideoTypeWidgetViewModel
    {
        public VideoTypeWidget Widget { get; set; }
        /// <summary>
        /// VideoTypeWidgetService fills this with the widget's types in the current culture,
        /// already sorted by DisplayOrder or ID.
        /// </summary>
        public IList<VideoType> VideoTypes { get; set; }
    }
}
