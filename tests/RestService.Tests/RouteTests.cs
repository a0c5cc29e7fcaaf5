using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RestService.Tests
{
    /// <summary>
    /// Created once for the test class. Dispose stops the service before the central server, then
    /// deletes both home folders.
    /// </summary>
    public sealed class WithCentralServer : IDisposable
    {
        public WithCentralServer()
        {
            CentralServer = ServiceProcess.StartCentralServer(ServiceProcess.FreePort());
            // The service is pointed at the central server's port and passed askTimeoutSeconds 20.
            Service = ServiceProcess.StartRestService(CentralServer.Port, askTimeoutSeconds: 20);
        }

        public ServiceProcess CentralServer { get; }

        public ServiceProcess Service { get; }

        public void Dispose()
        {
            Service.Dispose();
            CentralServer.Dispose();
            ServiceProcess.DeleteHome(Service.Home);
            ServiceProcess.DeleteHome(CentralServer.Home);
        }
    }

    /// <summary>Every route through the running service and the Central Server stand-in.</summary>
    public class RouteTests : IClassFixture<WithCentralServer>
    {
        private const string Entrance = "0f8fad5b-d9cb-469f-a165-70867728950e";
        private const string LoadingBay = "16fd2706-8baf-433b-82eb-8c7fada847da";
        private const string DoorAlarm = "b3c2f8a4-1d6e-4f0a-9c57-2e8d4a6b1f03";
        private readonly int port;

        public RouteTests(WithCentralServer fixture)
        {
            port = fixture.Service.Port;
        }

        /// <summary>
        /// Unless a test passes its own header, requests carry Https.User as the authorization.
        /// </summary>
        private HttpResponseMessage Get(string path, string authorization = Https.User) => Https.Send(port, HttpMethod.Get, path, authorization);

        private HttpResponseMessage Post(string path, string body) => Https.Send(port, HttpMethod.Post, path, body: body);

        private HttpResponseMessage Patch(string body, string ifMatch, string contentType = "application/json")
            => Https.Send(port, new HttpMethod("PATCH"), "/configapi/cameras", body: body, contentType: contentType,
                headers: ifMatch != null ? new[] { ("If-Match", ifMatch) } : new (string, string)[0]);

        /// <summary>
        /// Builds a JSON Patch array of identical replace operations on the camera's displayName,
        /// repeated times times. For example, times 2 gives two entries.
        /// </summary>
        private static string Rename(string id, string name, int times = 1)
            => new JArray(Enumerable.Repeat(new JObject { ["op"] = "replace", ["path"] = $"/{id}/cameraDescription/displayName", ["value"] = name }, times)).ToString();

        [Fact]
        public void CamerasAreListedByPage()
        {
            var response = Get("/configapi/cameras?page_number=1&page_size=2");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(2, JArray.Parse(response.Body()).Count);
            Assert.NotNull(response.Headers.ETag);
            // With page size 2 and three cameras, the Link header points to the next page, page 2.
            Assert.Contains("\"total_items\":3", response.Header("Paging-Metadata"));
            Assert.Contains("page_number=2&page_size=2>; rel=\"next\"", response.Header("Link"));
            Assert.Equal(HttpStatusCode.BadRequest, Get("/configapi/cameras?page_number=first").StatusCode);
        }

        [Fact]
        public void CameraIsReadById()
        {
            var response = Get($"/configapi/cameras/{Entrance}");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(Entrance, (string)JObject.Parse(response.Body())["id"]);
            Assert.NotNull(response.Headers.ETag);
            // A malformed id gives 400, while a well-formed but unknown id gives 404.
            Assert.Equal(HttpStatusCode.BadRequest, Get("/configapi/cameras/not-a-guid").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Get($"/configapi/cameras/{Guid.NewGuid()}").StatusCode);
        }

        [Fact]
        public void PatchRenamesACameraAndChangesTheETag()
        {
            // The collection's ETag is sent back as If-Match.
            var etag = Get("/configapi/cameras").Headers.ETag.Tag;

            var response = Patch(Rename(LoadingBay, "Dock"), etag);

            Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
            Assert.NotEqual(etag, response.Headers.ETag.Tag);
            Assert.Equal("Dock", (string)JObject.Parse(Get($"/configapi/cameras/{LoadingBay}").Body())["cameraDescription"]["displayName"]);
            // The ETag changed with the rename, so reusing the old one is refused with 412.
            Assert.Equal((HttpStatusCode)412, Patch(Rename(LoadingBay, "Dock 2"), etag).StatusCode);
        }

        /// <summary>
        /// Rows: no If-Match gives 428, a non-JSON content type gives 415, an operation without
        /// path or value gives 400, 101 operations give 413, and a blank name gives 422.
        /// </summary>
        [Theory]
        [InlineData(1, "Dock", false, "application/json", 428)]
        [InlineData(1, "Dock", true, "text/plain", 415)]
        [InlineData(0, "Dock", true, "application/json", 400)]
        [InlineData(101, "Dock", true, "application/json", 413)]
        [InlineData(1, " ", true, "application/json", 422)]
        public void PatchFaults(int operations, string name, bool withIfMatch, string contentType, int status)
        {
            var etag = withIfMatch ? Get("/configapi/cameras").Headers.ETag.Tag : null;

            Assert.Equal(status, (int)Patch(operations == 0 ? "[{\"op\":\"replace\"}]" : Rename(LoadingBay, name, operations), etag, contentType).StatusCode);
        }

        [Fact]
        public void ConfigurationIsActivated()
        {
            Assert.Equal(HttpStatusCode.Accepted, Post("/configapi/configactivation", "{\"ConfigLabel\":\"night\",\"ForceActivation\":true}").StatusCode);
            // A null body and a body with only a lower-case forceActivation and no ConfigLabel are
            // both rejected with 400.
            Assert.Equal(HttpStatusCode.BadRequest, Post("/configapi/configactivation", "null").StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, Post("/configapi/configactivation", "{\"forceActivation\":true}").StatusCode);
        }

        [Fact]
        public void VirtualInputsAreListedAndReadByIdOrNumber()
        {
            var page = Get("/serverapi/virtualinputs?page_number=2&page_size=2");
            var byId = JObject.Parse(Get($"/serverapi/virtualinputs/{DoorAlarm}").Body());
            var byNumber = JObject.Parse(Get("/serverapi/virtualinputs/3").Body());

            // Page 2 of size 2 holds one input, "Shift change", which number 3 also reads. List
            // items use camel-case property names, while single reads use Pascal case.
            Assert.Equal("Shift change", (string)JArray.Parse(page.Body()).Single()["displayName"]);
            Assert.Equal("Door alarm", (string)byId["DisplayName"]);
            Assert.Equal("Shift change", (string)byNumber["DisplayName"]);
            Assert.Equal(HttpStatusCode.NotFound, Get("/serverapi/virtualinputs/9").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Get($"/serverapi/virtualinputs/{Guid.NewGuid()}").StatusCode);
        }

        [Fact]
        public void VirtualInputIsSwitched()
        {
            Assert.Equal(HttpStatusCode.NoContent, Post("/serverapi/virtualinputs/2/state", "\"STATE_ACTIVE\"").StatusCode);
            Assert.Equal("STATE_ACTIVE", (string)JObject.Parse(Get("/serverapi/virtualinputs/2").Body())["State"]);
            // STATE_ON is not an accepted state value, so the request fails with 400.
            Assert.Equal(HttpStatusCode.BadRequest, Post($"/serverapi/virtualinputs/{DoorAlarm}/state", "\"STATE_ON\"").StatusCode);
        }

        [Fact]
        public void TextDataIsSentWithinItsLimits()
        {
            Assert.Equal(HttpStatusCode.NoContent, Post($"/serverapi/virtualinputs/{DoorAlarm}/textData", "{\"ExternalAlarmId\":7,\"Data\":[\"a\",\"b\"]}").StatusCode);
            // Eleven data entries are rejected, and so is a single entry of 8193 characters.
            Assert.Equal(HttpStatusCode.BadRequest, Post("/serverapi/virtualinputs/1/textData", new JObject { ["ExternalAlarmId"] = 7, ["Data"] = new JArray(Enumerable.Repeat("a", 11)) }.ToString()).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, Post("/serverapi/virtualinputs/1/textData", new JObject { ["ExternalAlarmId"] = 7, ["Data"] = new JArray(new string('a', 8193)) }.ToString()).StatusCode);
        }

        [Theory]
        [InlineData("Bearer valid-token", HttpStatusCode.OK)]
        [InlineData("Basic YWRtaW46YWRtaW4=", HttpStatusCode.OK)] // admin:admin
        [InlineData("Basic b3BlcmF0b3I6d3Jvbmc=", HttpStatusCode.Unauthorized)] // operator:wrong
        [InlineData("Bearer stolen-token", HttpStatusCode.Unauthorized)]
        public void CentralServerChecksTheCredentials(string authorization, HttpStatusCode status)
        {
            // Only the authorization header varies; the status shows whether the credentials were
            // accepted.
            Assert.Equal(status, Get("/serverapi/virtualinputs", authorization).StatusCode);
        }
    }
}
