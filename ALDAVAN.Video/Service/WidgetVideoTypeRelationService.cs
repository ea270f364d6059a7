/*
 * Keeps a widget's chosen video types as WidgetVideoTypeRelation rows, one per widget and type ID,
 * and reads the type IDs back for the widget services.
 */
using System.Collections.Generic;
using System.Linq;
using Easy;
using Easy.RepositoryPattern;
using ALDAVAN.Video.Models;

namespace ALDAVAN.Video.Service
{
    public class WidgetVideoTypeRelationService : ServiceBase<WidgetVideoTypeRelation>, IWidgetVideoTypeRelationService
    {
        public WidgetVideoTypeRelationService(IApplicationContext applicationContext, CMSDbContext dbContext) : base(applicationContext, dbContext)
        {
        }

        /// <summary>
        /// Replaces the widget's types with the given ones.
        /// </summary>
        public void SaveRelation(string widgetId, int[] videoTypeIds)
        {
            // All old rows are removed first, so saving replaces the set rather than adding to it.
            // A null or empty array therefore leaves no rows.
            Remove(m => m.WidgetId == widgetId);
            if (videoTypeIds != null && videoTypeIds.Length > 0)
            {
                // Distinct keeps one row per type, so [3, 3, 5] stores 3 and 5.
                AddRange(videoTypeIds.Distinct().Select(m => new WidgetVideoTypeRelation { WidgetId = widgetId, VideoTypeId = m }).ToArray());
            }
        }

        public IEnumerable<int> GetVideoTypesByWidgetID(string widgetId)
        {
            // Returns only the type IDs; the widget services turn them into an array.
            return Get(m => m.WidgetId == widgetId).Select(m => m.VideoTypeId);
        }
    }
}
