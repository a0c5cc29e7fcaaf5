/*
 * Handles an HTTP PATCH that carries a JSON Patch array for cameras. Inside the API version
 * context, it chains request precondition checks, credential lookup and patch-document parsing
 * into one Result. From that it builds an update command, runs it on the camera service, and turns
 * the outcome into either a No Content response or a fault response. A failure at any stage
 * carries its fault through the rest of the pipeline, so later stages are skipped.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Ixdalin.Foundation.Core;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Authentication;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Commands;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Queries;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Authentication;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities;
using Newtonsoft.Json.Linq;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.Cameras
{
	public sealed partial class CamerasController : ApiController
	{
		[HttpPatch]
		public Task<System.Net.Http.HttpResponseMessage> PatchAsync([FromBody] JArray jsonPatchDocument)
		{
			// Version negotiation is delegated, so PatchV10Async runs only through the shared
			// version helper.
			return RunInVersionContextAsync(() => PatchV10Async(jsonPatchDocument));
		}

		private async Task<System.Net.Http.HttpResponseMessage> PatchV10Async(JArray jsonPatchDocument)
		{
			// The null-conditional keeps a null body from throwing here; the count is then logged
			// as empty.
			Log.Debug($" Total requested camera patch operations {jsonPatchDocument?.Count}");

			// Query syntax over Result: each from step runs only if the previous one succeeded, so
			// the first fault wins. For example, a failed precondition means credentials are never
			// fetched and the patch is never parsed.
			Result<(HttpRequestMessage request, IEnumerable<(Guid, string)> patchOperations, Credentials credentials), Fault> validatedRequestInfo =
				from validRequest in PreconditionWithJsonHeaders(Request)
				from credentials in GetCredentials()
				from patchOperations in ParseValidatePatchDocument(jsonPatchDocument, maximumNumberOfPatchOperations)
				select (validRequest, patchOperations, credentials);

			// Command creation runs only when validation produced a value.
			var createCommandResult =
				await validatedRequestInfo.MapAsync(requestInfo => CreateUpdateCamerasCommandAsync(requestInfo.request, requestInfo.patchOperations, requestInfo.credentials))
											.ConfigureAwait(false);

			var serviceCommandResult = await createCommandResult.MapAsync(commandEnvelope => cameraService.ExecuteCommandAsync(commandEnvelope)).ConfigureAwait(false);

			// On success, the reply checksum becomes the ETag of an empty No Content response.
			return serviceCommandResult.Match(commandReplyMetadata => Request.NoContent().Etag(commandReplyMetadata.Checksum), fault => responseFormatter.CreateFaultResponse(Request, fault));
		}

		private Task<System.Net.Http.HttpResponseMessage> RunInVersionContextAsync(Func<Task<System.Net.Http.HttpResponseMessage>> functionV10)
		{
			return ControllerHelper.RunInVersionContextV10Async(apiVersionReader, apiVersionWriter, responseFormatter, Request, ApiVersionsSupported, ApiVersionCurrent, functionV10);
		}

		private Result<Credentials, Fault> GetCredentials()
		{
			return credentialsProvider.GetCredentialsResult(User);
		}

		/// <summary>
		/// Converts the parse exceptions for a null or malformed id into a BadRequest fault. For
		/// example, "abc" raises FormatException and yields BadRequest with its message and stack
		/// trace.
		/// </summary>
		private static Result<Guid, Fault> ParseEntityId(string id)
		{
			try
			{
				return Guid.Parse(id);
			}
			catch (ArgumentNullException e)
			{
				return Fault.Create(WellKnownFaults.BadRequest, e.Message, e.StackTrace);
			}
			catch (FormatException e)
			{
				return Fault.Create(WellKnownFaults.BadRequest, e.Message, e.StackTrace);
			}
		}
	}
}
