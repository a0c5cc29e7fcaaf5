/*
 * Serves HTTP reads of cameras: each public action runs its V1.0 handler through
 * RunInVersionContextAsync. For a single camera, GetV10Async parses the id and fetches the
 * caller's credentials, then wraps both in a query envelope for the camera service. It converts
 * the reply into a facade object that keeps the service checksum, and turns either the reply or a
 * Fault into an HTTP response. The constructor checks every dependency and the patch-operation
 * limit once, so the actions can rely on them.
 */
using System;
using System.Web.Http;
using System.Net.Http;
using System.Threading.Tasks;
using Ixdalin.Foundation.Core;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Authentication;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Queries;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Authentication;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Paging;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Versioning;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Cameras.Facade;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Cameras
{
    /// <product>BVMS_C_SW</product>
    /// <productSortOrder>500</productSortOrder>
    /// <productTarget>BVMS</productTarget>
    public sealed partial class CamerasController : ApiController
    {
        private readonly ICameraService cameraService;
        private readonly ICredentialsProvider credentialsProvider;
        private readonly IPagingHeadersProvider pagingHeadersProvider;
        private readonly IPagingParametersProvider pagingParametersProvider;
        private readonly IApiVersionReader apiVersionReader;
        private readonly IApiVersionWriter apiVersionWriter;
        private readonly IHttpResponseFormatter responseFormatter;
        /// <summary>
        /// Validated by Sanitize in the constructor, so it always lies in 1..10,000.
        /// </summary>
        private readonly int maximumNumberOfPatchOperations;

        public CamerasController
        (
            ICameraService cameraService,
            ICredentialsProvider credentialsProvider,
            IPagingHeadersProvider pagingHeadersProvider,
            IPagingParametersProvider pagingParametersProvider,
            Settings settings,
            IHttpResponseFormatter responseFormatter,
            IApiVersionReader apiVersionReader,
            IApiVersionWriter apiVersionWriter
        )
        {
            // Rejects limits outside 1..10,000 with an ArgumentException naming the settings
            // property: 0 or 10,001 throw, while 1 and 10,000 are returned unchanged.
            int Sanitize(Settings s)
            {
                const int MaximumNumberOfPatchOperationsLowerBound = 1;
                const int MaximumNumberOfPatchOperationsUpperBound = 10_000;

                var maximumNumberOfPatchOperations = s.MaximumNumberOfPatchOperations;
                if (maximumNumberOfPatchOperations < MaximumNumberOfPatchOperationsLowerBound || maximumNumberOfPatchOperations > MaximumNumberOfPatchOperationsUpperBound)
                {
                    throw new ArgumentException(string.Format("Value '{0}' out of range. Expected range: '{1}'..'{2}'", maximumNumberOfPatchOperations, MaximumNumberOfPatchOperationsLowerBound, MaximumNumberOfPatchOperationsUpperBound), nameof(Settings.MaximumNumberOfPatchOperations));
                }

                return maximumNumberOfPatchOperations;
            }

            // A null dependency throws ArgumentNullException and aborts construction, so no action
            // ever runs against a missing service.
            this.cameraService = cameraService ?? throw new ArgumentNullException(nameof(cameraService));
            this.credentialsProvider = credentialsProvider ?? throw new ArgumentNullException(nameof(credentialsProvider));
            this.pagingHeadersProvider = pagingHeadersProvider ?? throw new ArgumentNullException(nameof(pagingHeadersProvider));
            this.pagingParametersProvider = pagingParametersProvider ?? throw new ArgumentNullException(nameof(pagingParametersProvider));
            this.responseFormatter = responseFormatter ?? throw new ArgumentNullException(nameof(responseFormatter));
            this.apiVersionReader = apiVersionReader ?? throw new ArgumentNullException(nameof(apiVersionReader));
            this.apiVersionWriter = apiVersionWriter ?? throw new ArgumentNullException(nameof(apiVersionWriter));

            // Settings are null-checked inline before Sanitize runs, so Sanitize never receives
            // null.
            this.maximumNumberOfPatchOperations = Sanitize(settings ?? throw new ArgumentNullException(nameof(settings)));
        }

        /// <summary>
        /// Specifies whether or not retrieval of a specific collection resource is allowed.
        /// A value of true means that a GET Cameras/{uuid} will return an HTTP status code OK.
        /// A value of false means that a GET Cameras/{uuid} will return an HTTP status code MethodNotAllowed.
        /// </summary>
        internal bool IsGetByIdAllowed { get; set; }

        /// <summary>Retrieves a camera item.</summary>
        /// <param name="id">A unique identifier for the requested resource.</param>
        /// <remarks>
        /// Please note that the returned camera is abbreviated and might not contain all properties including
        /// optional once.
        /// </remarks>
        [HttpGet]
        public Task<HttpResponseMessage> GetAsync(string id)
        {
            // Only the V1.0 handler exists, and the version context wraps its response.
            return RunInVersionContextAsync(() => GetV10Async(id));
        }

        /// <summary>
        /// Retrieves a collection of CameraInfo objects.
        /// </summary>
        [HttpGet]
        public Task<HttpResponseMessage> GetAllAsync([FromUri(Name = "page_number")] int? pageNumber = default, [FromUri(Name = "page_size")] int? pageSize = default)
        {
            // Both paging values are null when the query string omits page_number or page_size,
            // and they are passed on unchanged.
            return RunInVersionContextAsync
            (
                () => GetAllV10Async(pageNumber, pageSize)
            );
        }

        private async Task<HttpResponseMessage> GetV10Async(string id)
        {
            // Chains the id parse and the credential lookup; if either yields a fault, that fault
            // becomes the envelope's outcome and no query is built.
            var queryEnvelope =
                from entityId in ParseEntityId(id)
                from credentials in GetCredentials()
                let query = new GetCameraById(entityId)
                select new TransportEnvelope<GetCameraById>(transport: query, credentials: credentials);

            // The service call is made only when the envelope holds a value; otherwise the earlier
            // fault carries through into result.
            Result<ChecksumReply<GetCameraByIdReply>, Fault> result = await queryEnvelope
                .MapAsync
                (
                    queryEnvelope => cameraService.ExecuteQueryAsync(queryEnvelope)
                )
                .ConfigureAwait(false);

            // Projects the service's CameraInfo onto the V1.0 facade shape and pairs it with the
            // reply's checksum, so the response can carry both.
            var checksumReply =
                from queryReply in result
                let payload = FacadeAssemblerV10.ToFacadeObject(queryReply.Payload.CameraInfo)
                let checksum = queryReply.Checksum
                select ChecksumReply.Create(payload, checksum);

            // Exactly one branch runs: a successful reply becomes an OK response, and any fault
            // from parsing, credentials or the service goes to the formatter.
            return checksumReply.Match
            (
                checksumReply =>
                {
                    return Request.Ok(checksumReply);
                },
                fault =>
                {
                    // The formatter builds the error response for the fault, so this controller
                    // maps no status codes itself.
                    return responseFormatter.CreateFaultResponse(Request, fault);
                }
            );
        }
    }
}
