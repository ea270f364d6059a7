/*
 * Declares CrawlResult, an editor entity adding no members.
 */
using Easy.Models;

namespace ALDAVAN.Search.Models
{
    public class CrawlResult:EditorEntity
    {
    }
}
