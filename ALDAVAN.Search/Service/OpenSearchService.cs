/*
 * Builds the OpenSearch description XML for the current origin, pointing the search URL template
 * and the search form at /SiteSearch/Search, and serializes it to a string.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ALDAVAN.Search.Models;

namespace ALDAVAN.Search.Service
{
    /// <summary>
    /// The OpenSearch description of the site search on the current origin.
    /// </summary>
    public class OpenSearchService : IOpenSearchService
    {
        private readonly IHostOptionProvider _hostOptionProvider;
        public OpenSearchService(IHostOptionProvider hostOptionProvider)
        {
            _hostOptionProvider = hostOptionProvider;
        }

        public string GetOpenSearchXML()
        {
            var origin = _hostOptionProvider.GetOrigin();
            // {searchTerms} is the OpenSearch placeholder that a client replaces with the user's
            // query.
            var description = new OpenSearchDescription
            {
                ShortName = _hostOptionProvider.GetHost(),
                Description = "Search " + _hostOptionProvider.GetHost(),
                InputEncoding = "UTF-8",
                Url = new[]
                {
                    new OpenSearchDescriptionUrl { type = "text/html", template = origin + "/SiteSearch/Search?q={searchTerms}" }
                },
                SearchForm = origin + "/SiteSearch/Search"
            };
            using (var stream = new MemoryStream())
            {
                // UTF8Encoding(false) writes no byte order mark, so the returned string does not
                // start with one.
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    new XmlSerializer(typeof(OpenSearchDescription)).Serialize(writer, description);
                }
                // The writer is disposed before this point, which flushes all XML into the stream.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
