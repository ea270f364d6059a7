/*
 * Item type returned by ICrawler.CrawlPageAsync; adds nothing to EditorEntity.
 */
using Easy.Models;

namespace ALDAVAN.Search.Models
{
    public class CrawlResult : EditorEntity
    {
    }
}
