using Easy.RepositoryPattern;

namespace ALDAVAN.Search.Models
{
    /// <summary>
    /// A page of search hits: Pagination plus the link format of the pager ("…&amp;p={0}").
    /// </summary>
    public class Pagin : Pagination
    {
        public Pagin()
        {
            PageSize = 10;
        }
        public string BaseUrlFormat { get; set; }
    }
}
