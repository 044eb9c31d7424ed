/*
 * Drives the report service end to end over HTTP against a test server built from Program, with
 * every path under api/reports. The helpers run calls in the order the service requires. They
 * register a client and create a Sample.trdx instance under it with a Name value. They then render
 * a document from that instance before asking for its info, pages or file. Send posts any body as
 * JSON and parses the reply as JSON only when it starts with a brace or bracket; otherwise it
 * keeps the raw text. The class fixture shares one server across tests, but each test registers
 * its own client, so no IDs are shared.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ReportsService.Tests
{
    public class ReportsServiceTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly HttpClient client;

        public ReportsServiceTests(WebApplicationFactory<Program> factory)
        {
            this.client = factory.CreateClient();
        }

        [Fact]
        public async Task ClientIsRegisteredAndUnregistered()
        {
            // Registration answers 200 with the new clientID; unregistering answers 204.
            var (status, body) = await this.Send(HttpMethod.Post, "clients");
            Assert.Equal(HttpStatusCode.OK, status);

            (status, _) = await this.Send(HttpMethod.Delete, "clients/" + body["clientID"]);
            Assert.Equal(HttpStatusCode.NoContent, status);
        }

        [Fact]
        public async Task ParametersOfAReportAreListed()
        {
            var (status, body) = await this.Send(HttpMethod.Post, "clients/" + await this.RegisterClient() + "/parameters", new { report = "Sample.trdx", parameterValues = new { Name = "Ann" } });

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("[{\"name\":\"Name\",\"value\":\"Ann\"}]", body.ToString(Formatting.None));
        }

        [Fact]
        public async Task InstanceIsCreatedAndDeleted()
        {
            string clientID = await this.RegisterClient();
            var (status, body) = await this.Send(HttpMethod.Post, "clients/" + clientID + "/instances", new { report = "Sample.trdx" });
            // Creating an instance answers 201 Created rather than 200.
            Assert.Equal(HttpStatusCode.Created, status);

            (status, _) = await this.Send(HttpMethod.Delete, "clients/" + clientID + "/instances/" + body["instanceID"]);
            Assert.Equal(HttpStatusCode.NoContent, status);
        }

        [Fact]
        public async Task DocumentIsRenderedAndReady()
        {
            var (status, body) = await this.Send(HttpMethod.Get, await this.CreateDocument("Ann") + "/info");

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.True((bool)body["documentReady"]);
            // Two pages means Sample.trdx renders with exactly one page break.
            Assert.Equal(2, (int)body["pageCount"]);
        }

        [Fact]
        public async Task PageShowsTheParameterValue()
        {
            // Pages count from 1, so page 2 is the text after the break, with Ann filled in.
            Assert.Equal("Page two: Ann\n", await this.GetPageContent("Ann", null, 2));
        }

        [Fact]
        public async Task PagePictureIsLinkedFromTheBasePathAndServed()
        {
            string content = await this.GetPageContent("Ann", null, 1);
            // Takes the src value of the first img tag: the text between the first src=" and the
            // next quote.
            string source = content.Split("src=\"")[1].Split('"')[0];

            // The picture link is absolute under /api/reports, so it can be fetched from the
            // server as it stands.
            Assert.StartsWith("/api/reports/clients/", source);
            Assert.Equal(File.ReadAllBytes("Reports/picture.png"), await this.client.GetByteArrayAsync(source));
        }

        [Fact]
        public async Task DocumentIsDownloadedShownInlineAndDeleted()
        {
            string document = "api/reports/" + await this.CreateDocument("Ann");

            var response = await this.client.GetAsync(document);
            // A plain download is an attachment named from the report and the format's extension:
            // Sample.html.
            Assert.Equal("Sample.html", response.Content.Headers.ContentDisposition.FileName);
            Assert.Contains("Page two: Ann", await response.Content.ReadAsStringAsync());
            // Asking for inline display leaves no Content-Disposition header at all.
            response = await this.client.GetAsync(document + "?response-content-disposition=inline");
            Assert.Null(response.Content.Headers.ContentDisposition);
            Assert.Equal(HttpStatusCode.NoContent, (await this.client.DeleteAsync(document)).StatusCode);
            // The deleted document's URL must then give 404.
            Assert.Equal(HttpStatusCode.NotFound, (await this.client.GetAsync(document)).StatusCode);
        }

        [Fact]
        public async Task DocumentIsBuiltOnAnInteractiveAction()
        {
            string document = await this.CreateDocument("Ann");
            var (status, _) = await this.Send(HttpMethod.Put, document + "/actions/toggle");
            Assert.Equal(HttpStatusCode.OK, status);

            // The document path splits into clients, clientID, instances, instanceID, documents
            // and documentID. Its first five parts therefore name the documents collection, and
            // part 5 is the document ID. The TXT document is built from that base document and the
            // action put on it above.
            string[] ids = document.Split('/');
            (status, _) = await this.Send(HttpMethod.Post, string.Join('/', ids, 0, 5), new { format = "TXT", baseDocumentID = ids[5], actionID = "toggle" });
            Assert.Equal(HttpStatusCode.Accepted, status);
        }

        [Fact]
        public async Task ExportFormatsAreListed()
        {
            var (status, body) = await this.Send(HttpMethod.Get, "formats");

            Assert.Equal(HttpStatusCode.OK, status);
            // Exactly HTML and TXT are expected, in this order.
            Assert.Equal(new[] { "HTML", "TXT" }, body.Select(format => (string)format["name"]));
        }

        [Fact]
        public async Task ErrorsAreJsonWithAStatusCode()
        {
            string clientID = await this.RegisterClient();
            var (status, body) = await this.Send(HttpMethod.Post, "clients/" + clientID + "/instances", new { report = "nothing.trdx" });
            // A report name that no resolver accepts gives 500, with the resolver's error text as
            // the JSON message.
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Equal("A report can't be created from nothing.trdx", (string)body["message"]);

            await this.Send(HttpMethod.Delete, "clients/" + clientID);
            (status, body) = await this.Send(HttpMethod.Post, "clients/" + clientID + "/instances", new { report = "Sample.trdx" });
            // After unregistering, the same client ID gives 404 and the message names it.
            Assert.Equal(HttpStatusCode.NotFound, status);
            Assert.Contains(clientID, (string)body["message"]);
        }

        [Fact]
        public async Task ViewerFileIsServedWithItsTypeAndCaching()
        {
            // Written under Resources in the app's base directory, where the resources route is
            // expected to read it.
            string folder = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "Resources", "styles")).FullName;
            File.WriteAllText(Path.Combine(folder, "viewer.css"), "body {}");

            var response = await this.client.GetAsync("api/reports/resources/styles/viewer.css");
            Assert.Equal("text/css", response.Content.Headers.ContentType.MediaType);
            // Viewer files are cached for one day: 24 hours of 3600 seconds is 86400 seconds.
            Assert.Equal("max-age=86400", response.Headers.CacheControl.ToString());
            Assert.Equal("body {}", await response.Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.NotFound, (await this.client.GetAsync("api/reports/resources/styles/missing.css")).StatusCode);
        }

        [Theory]
        [InlineData("parameters")]
        [InlineData("instances")]
        public async Task EmptyReportNameIsRefused(string route)
        {
            var (status, body) = await this.Send(HttpMethod.Post, "clients/" + await this.RegisterClient() + "/" + route, new { report = "" });

            Assert.Equal(HttpStatusCode.BadRequest, status);
            // The refusal comes back as plain text, so Send returns it as a string token.
            Assert.Equal("Missing report name", (string)body);
        }

        [Fact]
        public async Task ArrayValueReachesThePageJoined()
        {
            Assert.Equal("Page two: a, b\n", await this.GetPageContent(new[] { "a", "b" }, null, 2));
        }

        [Fact]
        public async Task ClientCultureIsKeptAndFormatsNumbers()
        {
            // The culture sent as CurrentCulture formats the value: 1234.5 under de-DE has a
            // decimal comma and no thousands grouping.
            Assert.Equal("Page two: 1234,5\n", await this.GetPageContent(1234.5, new { CurrentCulture = "de-DE" }, 2));
        }

        private async Task<string> RegisterClient()
        {
            return (string)(await this.Send(HttpMethod.Post, "clients")).Body["clientID"];
        }

        /// <summary>
        /// Returns the document's path relative to api/reports; a null deviceInfo is still sent, as
        /// a JSON null.
        /// </summary>
        private async Task<string> CreateDocument(object name, object deviceInfo = null)
        {
            string instances = "clients/" + await this.RegisterClient() + "/instances";
            var (_, instance) = await this.Send(HttpMethod.Post, instances, new { report = "Sample.trdx", parameterValues = new { Name = name } });
            string documents = instances + "/" + instance["instanceID"] + "/documents";
            var (status, document) = await this.Send(HttpMethod.Post, documents, new { format = "HTML", deviceInfo });
            Assert.Equal(HttpStatusCode.Accepted, status);
            return documents + "/" + document["documentID"];
        }

        private async Task<string> GetPageContent(object name, object deviceInfo, int pageNumber)
        {
            var (_, page) = await this.Send(HttpMethod.Get, await this.CreateDocument(name, deviceInfo) + "/pages/" + pageNumber);
            return (string)page["content"];
        }

        private async Task<(HttpStatusCode Status, JToken Body)> Send(HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, "api/reports/" + path);
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            var response = await this.client.SendAsync(request);
            string text = await response.Content.ReadAsStringAsync();
            // An empty body, as with a 204 reply, is kept as an empty string.
            return (response.StatusCode, text.StartsWith("{") || text.StartsWith("[") ? JToken.Parse(text) : text);
        }
    }
}
