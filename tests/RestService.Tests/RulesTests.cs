/*
 * Checks the service's rules by calling its formatter, paging, version, credential and
 * camera-patch code directly, with no process or network involved. Each test builds plain HTTP
 * messages, JSON or domain values, passes them to one static or freshly constructed piece of the
 * service, and compares the outcome. Results are compared either through their failure id (null
 * meaning success) or through the value they carry. The patch tests call the controller's parse,
 * precondition and overwrite steps one at a time, in the same order a PATCH passes through them.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Ixdalin.Foundation.Core;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Authentication;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Cameras;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Queries;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Authentication;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Paging;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Utilities;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Versioning;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Cameras;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RestService.Tests
{
    /// <summary>The rules under the routes, checked without the service: fault mapping, paging, versions, credentials, patch checks.</summary>
    public class RulesTests
    {
        /// <summary>
        /// Each fault id selects a status code and an errorCode. The errorCode can differ from the
        /// id, as ValidationFailed shows with 422 and UnprocessableEntity. An id the formatter does
        /// not know, here an exception type name, falls through to 500 and UnexpectedError.
        /// </summary>
        [Theory]
        [InlineData("Unauthenticated", 401, "Unauthenticated")]
        [InlineData("Unauthorized", 403, "Unauthorized")]
        [InlineData("Conflict", 412, "Conflict")]
        [InlineData("PreconditionRequired", 428, "PreconditionRequired")]
        [InlineData("ValidationFailed", 422, "UnprocessableEntity")]
        [InlineData("Unavailable", 503, "Unavailable")]
        [InlineData("System.InvalidOperationException", 500, "UnexpectedError")]
        public void FaultsMapToTheirStatusAndErrorCode(string faultId, int status, string errorCode)
        {
            // The delegate given to the formatter decides whether fault details are written. With
            // false, the trace passed as the third argument must not reach the body.
            var response = new HttpResponseFormatter(() => false).CreateFaultResponse(new HttpRequestMessage(), Fault.Create(faultId, "why", "trace"));

            var body = JObject.Parse(response.Content.ReadAsStringAsync().Result);
            Assert.Equal(status, (int)response.StatusCode);
            Assert.Equal(errorCode, (string)body["errorCode"]);
            Assert.Null(body["StackTrace"]);
            // Only the 500 case swaps the fault's own message for a fixed generic sentence. Every
            // other status passes "why" through unchanged.
            Assert.Equal(status == 500 ? "Server encountered an unexpected error when processing your request" : "why", (string)body["Message"]);
        }

        [Fact]
        public void FaultDetailsAreSentOnlyWhenConfigured()
        {
            // With the delegate returning true, the trace given to Fault.Create appears under
            // "StackTrace" in the body.
            var response = new HttpResponseFormatter(() => true).CreateFaultResponse(new HttpRequestMessage(), Fault.Create("boom", "why", "trace"));

            Assert.Equal("trace", (string)JObject.Parse(response.Content.ReadAsStringAsync().Result)["StackTrace"]);
        }

        /// <summary>
        /// Null values take the defaults of 1 and 50. Page 0 becomes 1, and size -3 falls back to
        /// the default of 50 rather than to some minimum. Size 500 is clamped to the maximum of
        /// 100, while page 4 is left as it is.
        /// </summary>
        [Theory]
        [InlineData(null, null, 1, 50)]
        [InlineData(0, -3, 1, 50)]
        [InlineData(4, 500, 4, 100)]
        public void PagingParametersAreCorrected(int? number, int? size, int expectedNumber, int expectedSize)
        {
            var parameters = new DefaultPagingParametersProvider(defaultPageSize: 50, maxPageSize: 100).GetPagingParameters(number, size);

            // Comparing tuples checks both corrected values in one assertion.
            Assert.Equal((expectedNumber, expectedSize), (parameters.PageNumber, parameters.PageSize));
        }

        [Fact]
        public void PagingHeadersDescribeThePageAndLinkTheOthers()
        {
            // The query already carries page_number and page_size. The links are built from this
            // URL by changing page_number only.
            var request = new HttpRequestMessage(HttpMethod.Get, "https://localhost:5399/configapi/cameras?page_number=2&page_size=20");

            // PagingMetadata(2, 20, 45) means page 2, size 20 and 45 items, so total_pages is
            // 45/20 rounded up, which is 3. ToDictionary throws if the provider ever yields a
            // header name twice.
            var headers = new DefaultPagingHeadersProvider().GetHeaders(request, new PagingMetadata(2, 20, 45)).ToDictionary(h => h.Name, h => h.Value);

            Assert.Equal("{\"page_number\":2,\"page_size\":20,\"total_pages\":3,\"total_items\":45}", headers["Paging-Metadata"]);
            // For page 2 of 3, first and prev both point to page 1, and next and last both point
            // to page 3. The four links are joined by commas with no space between them.
            Assert.Equal("<https://localhost:5399/configapi/cameras?page_number=1&page_size=20>; rel=\"first\","
                         + "<https://localhost:5399/configapi/cameras?page_number=1&page_size=20>; rel=\"prev\","
                         + "<https://localhost:5399/configapi/cameras?page_number=3&page_size=20>; rel=\"next\","
                         + "<https://localhost:5399/configapi/cameras?page_number=3&page_size=20>; rel=\"last\"", headers["Link"]);
        }

        /// <summary>
        /// With no header the version defaults to 1.0. A single number, non-numeric parts and a
        /// minor part of 99999999999, which is beyond Int32.MaxValue (2147483647), all fail with
        /// MalformedApiVersion.
        /// </summary>
        [Theory]
        [InlineData(null, "1.0")]
        [InlineData("2.1", "2.1")]
        [InlineData("2", null)]
        [InlineData("x.y", null)]
        [InlineData("2.99999999999", null)]
        public void ApiVersionIsReadFromTheHeaderOrDefaultsToOne(string header, string expected)
        {
            var request = new HttpRequestMessage();
            // The header is added without validation, so malformed values reach the reader exactly
            // as given.
            if (header != null)
                request.Headers.TryAddWithoutValidation("Api-Version", header);

            var version = new HttpRequestHeaderApiVersionReader().ParseApiVersion(request);

            // A null expected value stands for the MalformedApiVersion failure id. On success the
            // version's ToString form is compared, for example "2.1".
            Assert.Equal(expected ?? "MalformedApiVersion", version.IsSuccess ? version.Value.ToString() : version.Failure.Id);
        }

        [Fact]
        public void ApiVersionWriterListsSupportedVersionsOnlyWhenThereAreAny()
        {
            var writer = new HttpResponseHeaderApiVersionWriter();
            var withList = new HttpResponseMessage();
            var withoutList = new HttpResponseMessage();

            // One response gets two supported versions and the other gets an empty array. The
            // writer joins the list with ", " and omits the header entirely when the list is
            // empty.
            writer.WriteApiVersion(withList, new Version(1, 0), new[] { new Version(1, 0), new Version(2, 1) });
            writer.WriteApiVersion(withoutList, new Version(1, 0), new Version[0]);

            Assert.Equal("1.0, 2.1", withList.Headers.GetValues("Api-Versions-Supported").Single());
            Assert.False(withoutList.Headers.Contains("Api-Versions-Supported"));
        }

        [Theory]
        [InlineData("Basic " + "dXNlcjpwYXNz", "user", "pass")] // user:pass
        [InlineData("Bearer token-1", null, "token-1")]
        public void AuthorizationValuesBecomeCredentials(string header, string user, string secret)
        {
            // The Basic parser yields null for a value that is not Basic, so the Bearer parser
            // gets its turn. Both throw on malformed values of their own scheme.
            var principal = BasicAuthenticationHandler.ParseClaimsPrincipalFromAuthorizationHeaderValue(header)
                            ?? BearerTokenAuthenticationHandler.ParseClaimsPrincipalFromAuthorizationHeaderValue(header);

            // The composite provider accepts either principal kind. Reading .Value here relies on
            // the result being a success.
            var credentials = new CompositeCredentialsProvider(new BasicCredentialsProvider(), new BearerTokenCredentialsProvider()).GetCredentialsResult(principal).Value;

            // For Basic the pair is the user name and the password field the credentials keep. For
            // Bearer the user is null and the token is the secret.
            Assert.Equal((user, secret), credentials is BasicCredentials basic ? (basic.Username, basic.AdditionalBvmsInfo) : (null, ((BearerTokenCredentials)credentials).BearerToken));
        }

        /// <summary>
        /// The cases cover a value without a colon, an empty user name, text that is not Base64,
        /// and a Bearer scheme with no token. Each must throw rather than return null.
        /// </summary>
        [Theory]
        [InlineData("Basic dXNlcg==")] // user, no colon
        [InlineData("Basic OnB3")] // :pw
        [InlineData("Basic ###")]
        [InlineData("Bearer")]
        public void MalformedCredentialsAreRejected(string header)
        {
            Assert.Throws<System.Security.Authentication.AuthenticationException>(() =>
                BasicAuthenticationHandler.ParseClaimsPrincipalFromAuthorizationHeaderValue(header)
                ?? BearerTokenAuthenticationHandler.ParseClaimsPrincipalFromAuthorizationHeaderValue(header));
        }

        [Fact]
        public void NoCredentialsIsUnauthenticated()
        {
            // A null principal, meaning no Authorization header at all, becomes an Unauthenticated
            // failure with this exact message.
            var result = new BasicCredentialsProvider().GetCredentialsResult(null);

            Assert.Equal(("Unauthenticated", "Missing authorization information"), (result.Failure.Id, result.Failure.Message));
        }

        /// <summary>
        /// This is the same GUID that the patch paths in the tests below carry.
        /// </summary>
        private static readonly Guid CameraId = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");

        /// <summary>
        /// The helper builds count identical operations. A count of 0 yields an empty array, which
        /// the parser refuses as BadRequest.
        /// </summary>
        private static JArray Patch(string op, string path, string value, int count = 1)
            => new JArray(Enumerable.Range(0, count).Select(_ => new JObject { ["op"] = op, ["path"] = path, ["value"] = value }));

        /// <summary>
        /// A braced GUID in the path is accepted. An "add" op, a path other than displayName, and
        /// an unknown op are each BadRequest. An empty document is also BadRequest, and 4
        /// operations against a maximum of 3 gives RequestEntityTooLarge.
        /// </summary>
        [Theory]
        [InlineData("replace", "/{0f8fad5b-d9cb-469f-a165-70867728950e}/cameraDescription/displayName", 1, null)]
        [InlineData("add", "/0f8fad5b-d9cb-469f-a165-70867728950e/cameraDescription/displayName", 1, "BadRequest")]
        [InlineData("replace", "/0f8fad5b-d9cb-469f-a165-70867728950e/cameraDescription/networkAddress", 1, "BadRequest")]
        [InlineData("jump", "/0f8fad5b-d9cb-469f-a165-70867728950e/cameraDescription/displayName", 1, "BadRequest")]
        [InlineData("replace", "/0f8fad5b-d9cb-469f-a165-70867728950e/cameraDescription/displayName", 0, "BadRequest")]
        [InlineData("replace", "/0f8fad5b-d9cb-469f-a165-70867728950e/cameraDescription/displayName", 4, "RequestEntityTooLarge")]
        public void PatchDocumentsAreCheckedBeforeAnythingIsAsked(string op, string path, int count, string fault)
        {
            // On success the parser returns (camera id, new name) pairs, one per operation.
            var result = CamerasController.ParseValidatePatchDocument(Patch(op, path, "Gate", count), maximumNumberOfPatchOperations: 3);

            Assert.Equal(fault, result.IsFailure ? result.Failure.Id : null);
            if (result.IsSuccess)
                Assert.Equal((CameraId, "Gate"), result.Value.Single());
        }

        [Fact]
        public void ARemoveWithoutValueIsReadAndRefusedAsUnsupported()
        {
            // The operation has no "value" field. The parser still reads it and refuses it by its
            // op, with a message naming remove, instead of failing on the missing value.
            var patch = new JArray(new JObject { ["op"] = "remove", ["path"] = "/" + CameraId + "/cameraDescription/displayName" });

            var result = CamerasController.ParseValidatePatchDocument(patch, maximumNumberOfPatchOperations: 3);

            Assert.Equal("The 'remove' operation is not supported", result.Failure.Message);
        }

        /// <summary>
        /// Without If-Match the request fails with PreconditionRequired. A text/plain body fails
        /// with UnsupportedMediaType even though its tag matches, so the header check runs before
        /// the checksum check. A tag that differs from the current checksum gives Conflict, while
        /// the matching tag and "*" both pass.
        /// </summary>
        [Theory]
        [InlineData(null, "application/json", "PreconditionRequired")]
        [InlineData("\"abc\"", "text/plain", "UnsupportedMediaType")]
        [InlineData("\"old\"", "application/json", "Conflict")]
        [InlineData("\"abc\"", "application/json", null)]
        [InlineData("*", "application/json", null)]
        public void PatchNeedsJsonAndTheCurrentChecksum(string ifMatch, string contentType, string fault)
        {
            // The "[]" body exists only so the request has content headers to carry the content
            // type.
            var request = new HttpRequestMessage(new HttpMethod("PATCH"), "https://localhost/configapi/cameras") { Content = new StringContent("[]") };
            request.Content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
            if (ifMatch != null)
                request.Headers.IfMatch.Add(ifMatch == "*" ? EntityTagHeaderValue.Any : new EntityTagHeaderValue(ifMatch));
            // The current checksum is the unquoted "abc". The quoted tag "\"abc\"" must count as a
            // match for it.
            var reply = ChecksumReply.Create(new ListAllCamerasReply(new CameraInfo[0], 0), "abc");

            // The query chains the two checks through SelectMany, so the first failure ends the
            // chain. Fault_PreconditionCheck only sees requests whose headers passed.
            var result = from valid in CamerasController.PreconditionWithJsonHeaders(request)
                         from current in CamerasController.Fault_PreconditionCheck(valid, reply)
                         select current;

            Assert.Equal(fault, result.IsFailure ? result.Failure.Id : null);
        }

        /// <summary>
        /// A name made only of spaces is refused as UnprocessableEntity.
        /// </summary>
        [Theory]
        [InlineData("Gate 2", null)]
        [InlineData("   ", "UnprocessableEntity")]
        public void PatchRenamesOnlyTheNamedCamerasWithValidNames(string name, string fault)
        {
            var cameras = new[]
            {
                new CameraInfo(CameraId, new CameraDescription("Gate", "192.0.2.1", 1)),
                new CameraInfo(Guid.NewGuid(), new CameraDescription("Yard", "192.0.2.2", 2)),
            };

            // Only the camera named in the pairs is renamed. The success value holds that one
            // camera, with its network address kept, and leaves out the untouched second camera.
            var result = CamerasController.OverwriteCameraInfo(new[] { (CameraId, name) }, cameras);

            Assert.Equal(fault, result.IsFailure ? result.Failure.Id : null);
            if (result.IsSuccess)
                Assert.Equal((CameraId, name, "192.0.2.1"), result.Value.Select(c => (c.Id, c.CameraDescription.DisplayName, c.CameraDescription.NetworkAddress)).Single());
        }
    }
}
