/*
 * Checks controllers that set themselves up through the base class's overridable factory methods
 * instead of the injected configuration. The test host adds this assembly as an application part,
 * so the two controllers here answer at api/olderreports and api/nocachereports. A controller that
 * returns a cache can register a client and then create an instance under it. One that returns
 * none gets a 500 whose message mentions Storage.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Telerik.Reporting.Cache.Interfaces;
using Telerik.Reporting.Services.AspNetCore;
using Telerik.Reporting.Services.Engine;
using Xunit;

namespace ReportsService.Tests
{
    public class OlderReportsController : ReportsControllerBase
    {
        /// <summary>
        /// Static, so the cache outlives each per-request controller and the client registered in
        /// one request is found in the next.
        /// </summary>
        private static readonly MemoryStorage cache = new MemoryStorage();

        protected override IReportResolver CreateReportResolver()
        {
            return new ReportFileResolver("Reports");
        }

        protected override ICache CreateCache()
        {
            return cache;
        }
    }

    public class NoCacheReportsController : ReportsControllerBase
    {
        protected override IReportResolver CreateReportResolver()
        {
            return new ReportFileResolver("Reports");
        }
    }

    public class OlderConfigurationTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly HttpClient client;

        public OlderConfigurationTests(WebApplicationFactory<Program> factory)
        {
            // Adds the test assembly so MVC also finds the two controllers declared here.
            this.client = factory.WithWebHostBuilder(builder => builder.ConfigureServices(services => services.AddControllers().AddApplicationPart(typeof(OlderReportsController).Assembly))).CreateClient();
        }

        [Fact]
        public async Task OlderOverridesKeepTheStateInTheCache()
        {
            var response = await this.client.PostAsync("api/olderreports/clients", null);
            string clientID = (string)JObject.Parse(await response.Content.ReadAsStringAsync())["clientID"];

            response = await this.client.PostAsync("api/olderreports/clients/" + clientID + "/instances", new StringContent("{\"report\":\"Sample.trdx\"}", null, "application/json"));
            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        }

        [Fact]
        public async Task ControllerWithoutACacheIsRefused()
        {
            var response = await this.client.PostAsync("api/nocachereports/clients", null);

            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("Storage", (string)JObject.Parse(await response.Content.ReadAsStringAsync())["message"]);
        }
    }
}
