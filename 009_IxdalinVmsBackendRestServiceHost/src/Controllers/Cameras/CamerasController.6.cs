using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

using Ixdalin.Foundation.Core;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Authentication;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Commands;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Queries;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Paging;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities;

using Mapster;

using Newtonsoft.Json.Linq;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Cameras
{
    public sealed partial class CamerasController : ApiController
    {
        /// <summary>
        ///     Gets the updated cameras.
        /// </summary>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <returns>The <see cref="HttpResponseMessage" /> which represents the action result.</returns>
        public async Task<HttpResponseMessage> GetAsync(int? pageNumber = null, int? pageSize = null)
        {
            // Turns an ArgumentException from the paging provider into a BadRequest fault, so
            // invalid paging input becomes a client error and is not thrown out of the action.
            Result<PagingParameters, Fault> GetPagingParameters()
            {
                try
                {
                    return pagingParametersProvider.GetPagingParameters(pageNumber, pageSize);
                }
                catch (ArgumentException exception)
                {
                    Log.Debug("Paging parameters could not be read", exception);
                    return Fault.Create("BadRequest", exception.Message);
                }
            }

            // The paging parameters are kept next to the query envelope because the paging headers
            // need them once the query has run.
            var requestInfoResult =
                from pagingParameters in GetPagingParameters()
                from credentials in GetCredentials()
                select (queryEnvelope: new TransportEnvelope<ListAllCameras>(
                        new ListAllCameras(pagingParameters.PageNumber, pagingParameters.PageSize), credentials),
                    pagingParameters);

            var queryReplyResult =
                await requestInfoResult.Bind(requestInfo => cameraService.ExecuteQueryAsync(requestInfo.queryEnvelope));

            // The total number of cameras comes from the reply, not from the page, so the paging
            // metadata can describe every page.
            var responseInfoResult =
                from requestInfo in requestInfoResult
                from queryReply in queryReplyResult
                select (requestInfo, response: (
                    cameraInfos: queryReply.Payload.CameraInfos.Adapt<IEnumerable<Facade.CameraInfo>>(),
                    checksum: queryReply.Checksum,
                    totalNumberOfCameras: queryReply.Payload.TotalNumberOfCameras));

            // On success the body carries the cameras with their checksum and the paging headers
            // are added. Any fault goes to the formatter.
            return responseInfoResult.Match(
                responseInfo => Request.Ok(ChecksumReply.Create(responseInfo.response.cameraInfos, responseInfo.response.checksum))
                    .AddResponseHeaders(
                        pagingHeadersProvider.GetHeaders(
                            Request,
                            new PagingMetadata(responseInfo.requestInfo.pagingParameters.PageNumber,
                                responseInfo.requestInfo.pagingParameters.PageSize,
                                responseInfo.response.totalNumberOfCameras))),
                fault => responseFormatter.CreateFaultResponse(Request, fault));
        }

        /// <summary>
        ///     Gets asynchronously.
        /// </summary>
        /// <param name="id">The camera identifier.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <returns>The <see cref="HttpResponseMessage" /> which represents the action result.</returns>
        public async Task<HttpResponseMessage> GetByIdAsync(string id, int? pageNumber = null, int? pageSize = null)
        {
            // The 405 is returned unless IsGetByIdAllowed is set. pageNumber and pageSize play no
            // part in either branch.
            if (IsGetByIdAllowed)
            {
                return await GetV10Async(id);
            }
            else
            {
                return Request.CreateErrorResponse(HttpStatusCode.MethodNotAllowed,
                    "The requested resource does not support HTTP method 'GET' with id parameter.");
            }
        }

        /// <summary>
        ///     Patches the cameras.
        /// </summary>
        /// <param name="jsonPatchDocument">The JSON patch document.</param>
        /// <returns>The <see cref="HttpResponseMessage" /> which represents the action result.</returns>
        public async Task<HttpResponseMessage> PatchAsync(JArray jsonPatchDocument)
        {
            // The request and credentials are checked before the patch document is parsed. The
            // parse rejects documents with more than maximumNumberOfPatchOperations operations.
            var result = from validRequest in ValidateRequest(Request)
                from credentials in GetCredentials()
                from patchOperations in ParsePatchDocument(jsonPatchDocument, maximumNumberOfPatchOperations)
                select (validRequest, patchOperations, credentials);

            // Item1, Item2 and Item3 follow the order of the select above: validated request,
            // patch operations, credentials.
            var commandEnvelopeResult =
                await result.Bind(requestInfo =>
                    CreateUpdateCamerasCommandAsync(requestInfo.Item1, requestInfo.Item2, requestInfo.Item3));

            var replyResult =
                await commandEnvelopeResult.Bind(commandEnvelope => cameraService.ExecuteCommandAsync(commandEnvelope));

            // A successful patch returns 204 with the new checksum as the ETag, so the client can
            // send it with its next patch.
            return replyResult.Match(
                commandReplyMetadata => Request.NoContent()
                    .Etag(commandReplyMetadata.Checksum),
                fault => responseFormatter.CreateFaultResponse(Request, fault));
        }

        /// <summary>
        ///     Parses the patch document.
        /// </summary>
        /// <param name="jsonPatchDocument">The JSON patch document.</param>
        /// <param name="maximumNumberOfPatchOperations">The maximum number of patch operations.</param>
        /// <returns>The <see cref="Result{TValue,TFault}" /> which represents the action result.</returns>
        private static Result<IEnumerable<(Guid, string)>, Fault> ParsePatchDocument(JArray jsonPatchDocument,
            int maximumNumberOfPatchOperations)
        {
            // Parsing and validation are chained, so a document that fails to parse is never
            // validated.
            return from parsedPatchDocument in ParseJsonPatchDocument(jsonPatchDocument)
                from patchOperations in ValidatePatchDocument(parsedPatchDocument, maximumNumberOfPatchOperations)
                select patchOperations;
        }

        /// <summary>
        ///     Updates the cameras asynchronously.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="patchOperations">The patch operations.</param>
        /// <param name="credentials">The credentials.</param>
        /// <returns>The <see cref="Task{TResult}" /> which represents the action result.</returns>
        private async Task<Result<TransportEnvelope<UpdateCameras>, Fault>> CreateUpdateCamerasCommandAsync(
            HttpRequestMessage request, IEnumerable<(Guid, string)> patchOperations, Credentials credentials)
        {
            // Queries only the cameras named in the patch. Distinct means a camera patched by
            // several operations is fetched once.
            async Task<Result<ChecksumReply<ListAllCamerasReply>, Fault>> ListCamerasAsync()
            {
                var ids = patchOperations.Select(patchOperation => patchOperation.Item1);
                var requestPayload = new ListAllCameras(ids.Distinct());

                var queryEnvelope = new TransportEnvelope<ListAllCameras>(requestPayload, credentials);
                return await cameraService.ExecuteQueryAsync(queryEnvelope).ConfigureAwait(false);
            }

            // The current checksum of the listed cameras is checked against the request before any
            // patch is applied, so an update is built only when the checksum the client holds
            // still matches.
            return from checksumReply in await ListCamerasAsync()
                from validChecksumReply in ValidateChecksumReply(request, checksumReply)
                from patchedCameraInfos in PatchCameraInfos(patchOperations, validChecksumReply.Payload.CameraInfos)
                let command = new UpdateCameras(patchedCameraInfos)
                select new TransportEnvelope<UpdateCameras>(command, credentials);
        }
    }
}
