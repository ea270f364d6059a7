/*
 * Starts the WebHost once, in memory, with its SQLite database, admin token and plug-in folder all
 * under one new temporary folder, so no state is shared with earlier runs. Every test class in the
 * "host" collection gets this same instance and draws clients from Admin or Anonymous. Neither
 * client follows redirects, so tests can read the Location headers that create and save actions
 * answer with. HttpClients made by the factory are routed to this in-memory server too.
 */
using System;
using System.IO;
using System.Net.Http;
using ALDAVAN.WebHost;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ALDAVAN.Tests
{
    /// <summary>The WebHost on a fresh SQLite file and plug-in folder, shared by every test class.</summary>
    public class HostFixture : WebApplicationFactory<Program>
    {
        public const string AdminToken = "test-admin-token";
        /// <summary>
        /// A GUID in "N" form (no hyphens) makes the folder name unique per fixture instance. The
        /// folder lives as long as the fixture, so all tests in the collection share one database,
        /// one index and one plug-in folder.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "aldavan-tests-" + Guid.NewGuid().ToString("N"));

        protected override void ConfigureWebHost(Microsoft.AspNetCore.Hosting.IWebHostBuilder builder)
        {
            // The folder has to exist before SQLite can create test.db inside it.
            Directory.CreateDirectory(Folder);
            builder.UseSetting("ConnectionStrings:DefaultConnection", "Data Source=" + Path.Combine(Folder, "test.db"));
            builder.UseSetting("Admin:Token", AdminToken);
            // Plug-ins get their own folder under the temporary one; the Search index data is
            // stored below the plug-in path.
            builder.UseSetting("Plugins:Path", Path.Combine(Folder, "Plugins"));
            // HttpClients from the factory (the Search crawler's) reach this in-memory server.
            builder.ConfigureServices(services => services.ConfigureAll<Microsoft.Extensions.Http.HttpClientFactoryOptions>(o => o.HttpMessageHandlerBuilderActions.Add(b => b.PrimaryHandler = Server.CreateHandler())));
        }

        public HttpClient Admin()
        {
            var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            // Sending the configured Admin:Token in this header is what tells admin requests apart
            // from anonymous ones, which the tests expect to get 401.
            client.DefaultRequestHeaders.Add("X-Admin-Token", AdminToken);
            return client;
        }

        public HttpClient Anonymous() => CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
    }

    /// <summary>
    /// xUnit hands one HostFixture to every class marked [Collection("host")] and does not run
    /// those classes in parallel, so tests see each other's rows but never at the same moment.
    /// </summary>
    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }
}
