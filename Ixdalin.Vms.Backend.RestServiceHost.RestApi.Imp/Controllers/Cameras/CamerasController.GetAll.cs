using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Akka.Actor;
using Ixdalin.Foundation.Akka;
using Ixdalin.Foundation.Core;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Queries;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Paging;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Cameras.Facade;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities;
using Mapster;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Cameras
{
    public sealed partial class CamerasController : ApiController
    {
        private async Task<HttpResponseMessage> GetAllV10Async(int? pageNumber, int? pageSize)
        {
            // Paging is parsed before the credentials are read, and the query is built only from
            // both. The factory takes page size before page number, the reverse of this method's
            // parameters.
            var requestInfoResult = from pagingParameters in ParsePagingParameters(pageNumber, pageSize)
                                    from credentials in GetCredentials()
                                    let query = new ListAllCameras(QueryParameters.FromPageSizeAndPageNumber(pagingParameters.PageSize, pagingParameters.PageNumber))
                                    let queryEnvelope = new TransportEnvelope<ListAllCameras>(query, credentials)
                                    select (queryEnvelope, pagingParameters);
            // The camera service replies with a Result carrying a Fault, so server-side failures
            // follow the same path as request failures.
            var queryReplyResult = await requestInfoResult.MapAsync(param => cameraService.ExecuteQueryAsync(param.queryEnvelope)).ConfigureAwait(false);
            // Both results are combined so that a failure at either stage reaches the single Match
            // below.
            var responseInfoResult = from requestInfo in requestInfoResult
                    from queryReply in queryReplyResult
                    let payload = queryReply.Payload.CameraInfos.Select(FacadeAssemblerV10.ToFacadeObject)
                    let checksum = queryReply.Checksum
                    let totalResults = queryReply.Payload.TotalResults
                    select (requestInfo, (payload, checksum, totalResults));

            // The payload is a lazy Select. ToArray runs the facade mapping once, before
            // serialization.
            // The paging headers describe every page from the total the reply reports.
            return responseInfoResult.Match(c => Request.Ok(ChecksumReply.Create(c.Item2.payload.ToArray(), c.Item2.checksum))
                    .AddResponseHeaders(pagingHeadersProvider.GetHeaders(Request, new PagingMetadata(c.requestInfo.pagingParameters.PageNumber, c.requestInfo.pagingParameters.PageSize, c.Item2.totalResults))),
                failure => responseFormatter.CreateFaultResponse(Request, failure));
        }

        /// <summary>
        /// The provider corrects missing or out-of-range values; an ArgumentException it throws becomes a
        /// BadRequest fault.
        /// </summary>
        private Result<PagingParameters, Fault> ParsePagingParameters(int? pageNumber, int? pageSize)
            => Result.FromFunc<PagingParameters, ArgumentException>(() => pagingParametersProvider.GetPagingParameters(pageNumber, pageSize))
                .MapFailure(exception => Fault.Create(WellKnownFaults.BadRequest, exception.Message));
    }
}
