using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Ixdalin.Foundation.Core;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.VirtualInputService;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Authentication;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Paging;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Versioning;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.VirtualInputs.Facade;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities;
using SendVirtualInputData = Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.VirtualInputs.Facade.SendVirtualInputData;
using SwitchVirtualInput = Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.VirtualInputs.Facade.SwitchVirtualInput;
using VirtualInputInfo = Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.VirtualInputs.Facade.VirtualInputInfo;
using DomainVirtualInputInfo = Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.VirtualInputService.VirtualInputInfo;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.VirtualInputs
{
    /// <summary>
    ///     Resource controller to monitor virtual input
    /// </summary>
    [RoutePrefix("serverapi/virtualinputs")]
    public sealed class VirtualInputsController : ApiController
    {
        /// <summary>
        /// This is the only version the controller answers with. A new version needs an entry in
        /// ApiVersionsSupported and a matching dispatch.
        /// </summary>
        private static readonly Version ApiVersionCurrent = ControllerHelper.ApiVersion10;

        /// <summary>
        /// Requests asking for a version outside this list are handled by the version context, not
        /// by the endpoint bodies.
        /// </summary>
        private static readonly IReadOnlyList<Version> ApiVersionsSupported =
            new List<Version> {ControllerHelper.ApiVersion10};

        // Function of this controller uses 'Text' scenario of the virtual input
        // Max length of additional data string property is 8192.
        // We use this value as a total value for all strings in the provided text data.
        private const int MaxAdditionalDataValueChars = 8192;

        private readonly IVirtualInputService virtualInputService;
        private readonly IHttpResponseFormatter responseFormatter;
        private readonly ICredentialsProvider credentialsProvider;
        private readonly IPagingHeadersProvider pagingHeadersProvider;
        private readonly IPagingParametersProvider pagingParametersProvider;
        private readonly IApiVersionReader apiVersionReader;
        private readonly IApiVersionWriter apiVersionWriter;

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.VirtualInputs.VirtualInputsController" />
        ///     class.
        /// </summary>
        /// <param name="virtualInputService">
        ///     Provides the domain service for the interface with the Central Server.
        /// </param>
        /// <param name="credentialsProvider">Provides the credentials for the calling user.</param>
        /// <param name="pagingHeadersProvider">Provides pagination headers.</param>
        /// <param name="pagingParametersProvider">
        ///     Provides the page size and page number from the requeststring.
        /// </param>
        /// <param name="responseFormatter">Format the response message returned to client.</param>
        /// <param name="apiVersionReader">Reads the API version from the incoming request.</param>
        /// <param name="apiVersionWriter">Write the API version(s) response headers.</param>
        public VirtualInputsController(
            IVirtualInputService virtualInputService,
            ICredentialsProvider credentialsProvider,
            IPagingHeadersProvider pagingHeadersProvider,
            IPagingParametersProvider pagingParametersProvider,
            IHttpResponseFormatter responseFormatter,
            IApiVersionReader apiVersionReader,
            IApiVersionWriter apiVersionWriter)
        {
            // Each dependency is checked at construction, so a missing registration fails when the
            // controller is created rather than on the first request.
            this.virtualInputService = virtualInputService ??
                                       throw new ArgumentNullException(nameof(virtualInputService));
            this.credentialsProvider = credentialsProvider ?? throw new ArgumentNullException(nameof(credentialsProvider));
            this.pagingHeadersProvider = pagingHeadersProvider ??
                                         throw new ArgumentNullException(nameof(pagingHeadersProvider));
            this.pagingParametersProvider = pagingParametersProvider ??
                                            throw new ArgumentNullException(nameof(pagingParametersProvider));
            this.responseFormatter = responseFormatter ?? throw new ArgumentNullException(nameof(responseFormatter));
            this.apiVersionReader = apiVersionReader ?? throw new ArgumentNullException(nameof(apiVersionReader));
            this.apiVersionWriter = apiVersionWriter ?? throw new ArgumentNullException(nameof(apiVersionWriter));
        }

        /// <summary>
        ///     Gets all virtual inputs.
        /// </summary>
        /// <param name="pageNumber"> Page, which should be returned.</param>
        /// <param name="pageSize"> Maximum number of items to return per page.</param>
        /// <returns>The list of all virtual inputs.</returns>
        /// <response code="200">Success.</response>
        /// <response code="400">Pagination parameter are not provided or malformed.</response>
        /// <response code="500">Internal server error.</response>
        /// <response code="503">Monitoring device not enabled.</response>
        [HttpGet]
        [Route("")]
        public Task<HttpResponseMessage> GetAllAsync(
            [FromUri(Name = "page_number")] int? pageNumber = default(int?),
            [FromUri(Name = "page_size")] int? pageSize = default(int?)) => RunInVersionContextAsync(
            () => GetAllV10Async(pageNumber, pageSize));

        /// <summary>
        ///     Gets the status of virtual input with the given ID.
        /// </summary>
        /// <param name="id">The ID of the requested <see cref="VirtualInputInfo" />.</param>
        /// <returns>The virtual input info, <see cref="VirtualInputInfo" /> object.</returns>
        /// <response code="200">Success.</response>
        /// <response code="400">Malformed id.</response>
        /// <response code="404">Virtual input not found.</response>
        /// <response code="500">Internal server error.</response>
        /// <response code="503">Virtual input functionality not enabled.</response>
        [HttpGet]
        [Route("{id}")]
        public Task<HttpResponseMessage> GetAsync(string id) =>
            RunWithIdAsync(id, GetV10Async);


        /// <summary>
        ///     Switches the virtual input.
        /// </summary>
        /// <param name="id">The ID of the requested <see cref="VirtualInputInfo" />.</param>
        /// <param name="requestedState">
        ///     Contains the requested state of this virtual input. The following values
        ///     supported:
        ///     STATE_ACTIVE, STATE_INACTIVE.
        /// </param>
        /// <returns>no proper results</returns>
        /// <response code="200">Success.</response>
        /// <response code="400">Malformed id.</response>
        /// <response code="403">Monitoring device disabled.</response>
        /// <response code="404">Virtual input not found.</response>
        /// <response code="500">Internal server error.</response>
        [HttpPost]
        [Route("{id}/state")]
        public Task<HttpResponseMessage> SwitchAsync(
            [FromUri] string id,
            [FromBody] string requestedState) => RunWithIdAsync(id, c => SwitchV10Async(c, requestedState));

        /// <summary>
        ///     Sends the data. Operation uses 'Text' scenario of the virtual input. Function accepts a list of strings. Total
        ///     length of all strings should not exceed 8192 characters.
        /// </summary>
        /// <param name="id">The ID of the requested <see cref="VirtualInputInfo" />.</param>
        /// <param name="data">
        ///     Contains the text data, which should be send to the virtual input. List should contain up
        ///     to 10 strings.
        ///     Total length of all strings should not exceed 8192 characters.
        /// </param>
        /// <returns>no proper results</returns>
        /// <response code="200">Success.</response>
        /// <response code="400">Malformed id or data</response>
        /// <response code="403">Monitoring device disabled.</response>
        /// <response code="404">Virtual input not found.</response>
        /// <response code="500">Internal server error.</response>
        [HttpPost]
        [Route("{id}/textData")]
        public Task<HttpResponseMessage> SendDataAsync(
            [FromUri] string id,
            [FromBody] SendVirtualInputData data) => RunWithIdAsync(id, c => SendDataV10Async(c, data));

        /// <summary>
        ///     Gets the status of virtual input with the given number.
        /// </summary>
        /// <param name="inputNumber">Number of virtual input to be fetched.</param>
        /// <returns>The virtual input info, <see cref="VirtualInputInfo" /> object.</returns>
        /// <response code="200">Success.</response>
        /// <response code="400">Malformed id.</response>
        /// <response code="404">Virtual input not found.</response>
        /// <response code="500">Internal server error.</response>
        /// <response code="503">Virtual input functionality not enabled.</response>
        [Route("{inputNumber:int}")]
        public Task<HttpResponseMessage> GetByNumberAsync(
            [FromUri] int inputNumber) =>
            RunWithInputNumberAsync(inputNumber, GetV10Async);

        /// <summary>
        ///     Switches the virtual input.
        /// </summary>
        /// <param name="inputNumber">Number of virtual input to be switched.</param>
        /// <param name="requestedState">
        ///     Contains the requested state of this virtual input. The following values
        ///     supported:
        ///     STATE_ACTIVE, STATE_INACTIVE.
        /// </param>
        /// <returns>no proper results</returns>
        /// <response code="200">Success.</response>
        /// <response code="400">Malformed inputNumber.</response>
        /// <response code="403">Monitoring device disabled.</response>
        /// <response code="404">Virtual input not found.</response>
        /// <response code="500">Internal server error.</response>
        [HttpPost]
        [Route("{inputNumber:int}/state")]
        public Task<HttpResponseMessage> SwitchByNumberAsync(
            [FromUri] int inputNumber,
            [FromBody] string requestedState) =>
            RunWithInputNumberAsync(inputNumber, id => SwitchV10Async(id, requestedState));

        /// <summary>
        ///     Sends the data. Operation uses 'Text' scenario of the virtual input. Function accepts a list of strings. Total
        ///     length of all strings should not exceed 8192 characters.
        /// </summary>
        /// <param name="inputNumber">Number of virtual input for which text data has to be sent.</param>
        /// <param name="data">
        ///     Contains the text data, which should be send to the virtual input. List should contain up
        ///     to 10 strings.
        ///     Total length of all strings should not exceed 8192 characters.
        /// </param>
        /// <returns>no proper results</returns>
        /// <response code="200">Success.</response>
        /// <response code="400">Malformed inputNumber or data</response>
        /// <response code="403">Monitoring device disabled.</response>
        /// <response code="404">Virtual input not found.</response>
        /// <response code="500">Internal server error.</response>
        [HttpPost]
        [Route("{inputNumber:int}/textData")]
        public Task<HttpResponseMessage> SendDataByNumberAsync(
            [FromUri] int inputNumber,
            [FromBody] SendVirtualInputData data) => RunWithInputNumberAsync(inputNumber, id => SendDataV10Async(id, data));

        /// <summary>
        /// The int route constraint means only values that parse as int reach here.
        /// </summary>
        private Task<HttpResponseMessage> RunWithInputNumberAsync(int inputNumber,
            Func<Guid, Task<HttpResponseMessage>> functionV10) =>
            RunInVersionContextAsync(async () =>
            {
                // This is a separate query by input number. The GET by number then queries again
                // by the resolved Guid, so it makes two service calls.
                var result = await GetVirtualInputInfoFromInputNumberAsync(inputNumber);

                // The input number is first turned into the entity Guid, and then the same V10
                // function used by the ID routes runs, so both route kinds behave the same after
                // the lookup. A lookup fault is formatted here and the function is never called.
                return await result
                    .MatchAsync(
                        s => functionV10(s.Id),
                        f => Task.FromResult(responseFormatter.CreateFaultResponse(Request, f)));
            });

        /// <summary>
        /// The ID routes accept a string rather than a Guid so that malformed IDs receive the
        /// documented BadRequest message instead of a binding failure.
        /// </summary>
        private Task<HttpResponseMessage> RunWithIdAsync(string id, Func<Guid, Task<HttpResponseMessage>> functionV10)
        {
            return RunInVersionContextAsync(async () =>
            {
                // A non-GUID id is answered with BadRequest before any credentials are read or the
                // service is called.
                if (!Guid.TryParse(id, out var deviceId))
                {
                    return CreateFaultResponse(
                        WellKnownFaults.BadRequest,
                        "Malformed Id of requested entity, expected format 'XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX'");
                }

                // The function receives the parsed Guid, so the V10 methods never see the raw
                // route value.
                return await functionV10(deviceId);
            });
        }

        private async Task<HttpResponseMessage> GetV10Async(Guid id)
        {
            // The query is scoped to exactly one entity ID.
            var requestInfoResult = from credentials in GetCredentials()
                let query = ListAllVirtualInputs.FromEntityIds(new[] {id})
                select new TransportEnvelope<ListAllVirtualInputs>(query, credentials);

            // The service is called only when credentials were obtained. Otherwise the credential
            // fault passes through unchanged.
            var queryReplyResult = await requestInfoResult
                .MapAsync(requestInfo => virtualInputService.ExecuteQueryAsync(requestInfo));

            // Combining both results means the first failure, whether credentials or query,
            // decides the fault response.
            var responseInfoResult = from requestInfo in requestInfoResult
                from queryReply in queryReplyResult
                select (requestInfo, queryReply.Payload.VirtualInputInfos.Select(
                    s => s.ToFacade()).ToList());

            return await responseInfoResult.MatchAsync(
                responseInfo =>
                {
                    // The query is scoped to one ID, so 0 results means the input is absent or the
                    // user lacks permission for it. One result is returned as 200. More than one
                    // is reported as an error and no item is picked.
                    return responseInfo.Item2.Count switch
                    {
                        0 => Task.FromResult(
                            CreateFaultResponse(WellKnownFaults.NotFound,
                                $"An entity with ID '{id}' is not present in the repository, or the user has no device permission for it.")),

                        1 => Ok(responseInfo.Item2[0]).ExecuteAsync(default(CancellationToken)),

                        _ => Task.FromResult(CreateFaultResponse(WellKnownFaults.UnexpectedError, StringConstants.MoreTheOneItemFound)),
                    };
                },
                fault => Task.FromResult(responseFormatter.CreateFaultResponse(Request, fault)));
        }

        /// <summary>
        /// pageNumber and pageSize may be null. Whether defaults apply is decided by the paging
        /// provider.
        /// </summary>
        private async Task<HttpResponseMessage> GetAllV10Async(int? pageNumber, int? pageSize)
        {
            // An ArgumentException thrown by the paging provider becomes a BadRequest fault
            // carrying its message. Credentials are read only after paging parameters are valid.
            var requestInfoResult = from pagingParameters in Result.FromFunc<PagingParameters, ArgumentException>(() => pagingParametersProvider
                    .GetPagingParameters(pageNumber, pageSize))
                .MapFailure(ex => Fault.Create(WellKnownFaults.BadRequest, ex.Message))
                from credentials in GetCredentials()
                let query = new ListAllVirtualInputs(
                    QueryParameters.FromPageSizeAndPageNumber(
                        pagingParameters.PageSize, pagingParameters.PageNumber))
                let queryEnvelope = new TransportEnvelope<ListAllVirtualInputs>(query, credentials)
                select (queryEnvelope, pagingParameters);

            var queryReplyResult = await requestInfoResult
                .MapAsync(requestInfo => virtualInputService.ExecuteQueryAsync(requestInfo.Item1))
                .ConfigureAwait(false);

            // The resolved paging parameters are carried along so the paging headers report the
            // page number and size returned by the provider, not the raw query values.
            var responseInfoResult = from requestInfo in requestInfoResult
                from queryReply in queryReplyResult
                let payload = queryReply.Payload.VirtualInputInfos.Select(s => s.ToFacade())
                let checksum = queryReply.Checksum
                let totalResults = queryReply.Payload.TotalResults
                select (requestInfo, (payload, checksum, totalResults));

            // The body wraps the items together with the reply checksum. TotalResults from the
            // reply feeds the paging headers so clients can compute the remaining pages.
            return responseInfoResult.Match(responseInfo =>
                    Request
                        .Ok(ChecksumReply.Create(responseInfo.Item2.payload, responseInfo.Item2.checksum))
                        .AddResponseHeaders(pagingHeadersProvider.GetHeaders(Request,
                            new PagingMetadata(responseInfo.Item1.Item2.PageNumber, responseInfo.Item1.Item2.PageSize,
                                responseInfo.Item2.totalResults))),
                fault => responseFormatter.CreateFaultResponse(Request, fault));
        }

        private async Task<HttpResponseMessage> SwitchV10Async(Guid id, string requestedState)
        {
            // Any non-null string is forwarded, and this method does not compare it against the
            // supported states.
            if (requestedState == null)
            {
                return CreateFaultResponse(WellKnownFaults.BadRequest, "Requested state is expected in the body");
            }

            // On success the response is 204 No Content. Credential failures are passed in as a
            // Result rather than checked here.
            return await ControllerHelper.ExecuteCommandAsync(
                responseFormatter,
                Request,
                GetCredentials(),
                StringConstants.EmptyCommandMessage,
                r => r.NoContent(),
                new SwitchVirtualInput(id, requestedState),
                c => c.ToDomain(),
                virtualInputService.ExecuteCommandAsync);
        }

        private async Task<HttpResponseMessage> SendDataV10Async(Guid id, SendVirtualInputData data)
        {
            // A missing or unparsable body binds to null and is rejected before the count and
            // length checks.
            if (data == null)
            {
                return CreateFaultResponse(WellKnownFaults.BadRequest, "Text Data is expected in the body");
            }

            // A null Data list makes this comparison null, which counts as false, so a body with
            // no list passes this check. Exactly 10 strings are accepted and 11 are rejected.
            if (data.Data?.Count() > 10)
            {
                return CreateFaultResponse(WellKnownFaults.BadRequest,
                    "Count of data strings, to be send to the virtual input, could not exceed 10 strings");
            }

            // Null entries add nothing, and Length counts UTF-16 chars. For example, strings of
            // 4000, 4000 and 200 chars give 8200, which is over 8192 and is rejected, while a null
            // Data list leaves totalLen null, so the check below does not fire.
            var totalLen = data.Data?.Where(s => s != null).Sum(s => s.Length);
            if (totalLen > MaxAdditionalDataValueChars)
            {
                return CreateFaultResponse(WellKnownFaults.BadRequest,
                    $"Total length of all strings in text data should not exceed {MaxAdditionalDataValueChars} characters.");
            }

            // The resolved Guid is attached while converting to the domain command, because the
            // body itself carries no ID.
            return await ControllerHelper.ExecuteCommandAsync(
                responseFormatter,
                Request,
                GetCredentials(),
                StringConstants.EmptyCommandMessage,
                r => r.NoContent(),
                data,
                c => c.ToDomain(id),
                virtualInputService.ExecuteCommandAsync);
        }

        /// <summary>
        /// Every endpoint goes through this wrapper, so the version reading, version headers and
        /// supported list apply to all of them, and the ID or number work runs inside it.
        /// </summary>
        private Task<HttpResponseMessage> RunInVersionContextAsync(Func<Task<HttpResponseMessage>> functionV10) => ControllerHelper
            .RunInVersionContextV10Async(
                apiVersionReader,
                apiVersionWriter,
                responseFormatter,
                Request,
                ApiVersionsSupported,
                ApiVersionCurrent,
                functionV10);

        /// <summary>
        /// Credentials come from the request principal. A failure here is a Fault that stops every
        /// query and command before the service is reached.
        /// </summary>
        private Result<Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Authentication.Credentials, Fault> GetCredentials() =>
            credentialsProvider.GetCredentialsResult(User);

        /// <summary>
        /// Each controller-side rejection goes through the shared formatter, so it has the same
        /// fault shape as faults returned by the service.
        /// </summary>
        private HttpResponseMessage CreateFaultResponse(string errorCode, string message) =>
            responseFormatter.CreateFaultResponse(Request, Fault.Create(errorCode, message));

        /// <summary>
        /// This returns the domain info rather than the facade, since callers only need its Id to
        /// continue with the Guid-based functions.
        /// </summary>
        private async Task<Result<DomainVirtualInputInfo, Fault>>
            GetVirtualInputInfoFromInputNumberAsync(int inputNumber)
        {
            // The query is scoped to the single requested number.
            var requestInfoResult = from credentials in GetCredentials()
                let query = ListAllVirtualInputs.FromInputNumbers(new[] {inputNumber})
                select new TransportEnvelope<ListAllVirtualInputs>(query, credentials);

            var queryReplyResult = await requestInfoResult
                .MapAsync(virtualInputService.ExecuteQueryAsync);

            var responseInfoResult = from requestInfo in requestInfoResult
                from queryReply in queryReplyResult
                select queryReply.Payload.VirtualInputInfos.ToList();

            // A credential or query fault is converted directly into a failed Result, so the
            // caller formats it without a second query.
            return responseInfoResult.Match(responseInfo =>
                {
                    // The counts follow the same rules as in GetV10Async: none means not found or
                    // no permission, exactly one is returned, and any more is an error.
                    return responseInfo.Count switch
                    {
                        0 => Result.FromFailure<DomainVirtualInputInfo>(
                            Fault.Create(WellKnownFaults.NotFound,
                                $"An entity with input number '{inputNumber}' is not present in the repository, or the user has no device permission for it")),

                        1 => Result.FromValue(responseInfo[0]),

                        _ => Result.FromFailure<DomainVirtualInputInfo>(Fault.Create(WellKnownFaults.UnexpectedError,
                            StringConstants.MoreTheOneItemFound)),
                    };
                },
                fault => fault);
        }
    }
}
