using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace ALDAVAN.Tests
{
    [Collection("host")]
    public class HostTests
    {
        private readonly HostFixture _host;
        public HostTests(HostFixture host) => _host = host;

        [Fact]
        public async Task SitemapStartsEmptyAndHostAdminNeedsTheToken()
        {
            var sitemap = await _host.Anonymous().GetStringAsync("/sitemap.xml");
            Assert.Contains("<urlset", sitemap);
            var refused = await _host.Anonymous().PostAsync("/HostAdmin/PublishPage/x", null);
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
        }
    }
}
