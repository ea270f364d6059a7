/*
 * Stores which video types a widget shows. SaveRelation replaces a widget's whole set, and
 * GetVideoTypesByWidgetID reads the type IDs back.
 */
using System.Collections.Generic;
using Easy.RepositoryPattern;
using ALDAVAN.Video.Models;

namespace ALDAVAN.Video.Service
{
    public interface IWidgetVideoTypeRelationService : IService<WidgetVideoTypeRelation>
    {
        void SaveRelation(string widgetId, int[] videoTypeIds);
        IEnumerable<int> GetVideoTypesByWidgetID(string widgetId);
    }
}
