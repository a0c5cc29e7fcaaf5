/*
 * Turns a JSON Patch array into a list of camera ids, each paired with a new display name. The
 * generic patch parser runs first, and only if it succeeds are its operations checked here, one by
 * one in document order. The first operation with any fault ends the whole request with that
 * fault, so no partial list is ever returned. An operation passes only when it is a replace and
 * its path is one camera GUID followed by /cameraDescription/displayName. The GUID is then read
 * back out of the path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Foundation.Core;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model;
using Newtonsoft.Json.Linq;
using static Ixdalin.Foundation.Core.Fault;
using static Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.WellKnownFaults;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities
{
    public static class CamerasJsonRequestValidator
    {
        /// <summary>
        /// Matches paths like /0f8fad5b-d9cb-469f-a165-70867728950e/cameraDescription/displayName.
        /// A pair of braces around the GUID is optional and its hex digits ignore case, but the
        /// property segments are case-sensitive.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex CameraDescriptionPathRegex = new System.Text.RegularExpressions.Regex(@"^/(\{)?[a-fA-F\d]{8}-([a-fA-F\d]{4}-){3}[a-fA-F\d]{12}(?(1)\})/cameraDescription/displayName$", System.Text.RegularExpressions.RegexOptions.Compiled);

        public static Result<IEnumerable<(Guid entityId, string cameraName)>, Fault> ParseAndValidateJsonRequest(JArray jsonPatchOperations)
        {
            return JsonPatchRequestHelper.ParseJsonPatchRequest(jsonPatchOperations)
                .Bind<Fault, IEnumerable<(JsonPatchOperation op, string path, string value)>, IEnumerable<(Guid entityId, string cameraName)>>(ValidateAndGetCameraNames);
        }

        private static Result<IEnumerable<(Guid entityId, string cameraName)>, Fault> ValidateAndGetCameraNames(IEnumerable<(JsonPatchOperation op, string path, string value)> parsedJsonPatchOperations)
        {
            var result = new List<(Guid entityId, string cameraName)>();
            foreach (var (operation, path, value) in parsedJsonPatchOperations)
            {
                // Both checks run before the decision, but only the first fault is kept, so an add
                // on a bad path reports the unsupported operation rather than the path.
                var faults = Validate(operation, path).ToList();
                if (faults.Any())
                {
                    return faults.First();
                }

                // The value is taken as given: the parser rejects a missing value for replace, but
                // an empty string gets through as a name.
                result.Add((GetEntityIdFromPath(path), value));
            }

            return result;
        }

        private static IEnumerable<Fault> Validate(JsonPatchOperation operation, string path)
        {

            if (JsonPatchOperation.Replace != operation)
            {
                yield return Create(BadRequest, $"The '{operation.ToString().ToLower()}' operation is not supported");
            }
            if (!CameraDescriptionPathRegex.IsMatch(path))
            {
                yield return Create(BadRequest, $"The provided string '{path}' is an invalid path");
            }
        }

        private static Guid GetEntityIdFromPath(string cameraDescriptionPath)
        {
            var pathElements = cameraDescriptionPath.Split('/').ToArray();
            // Splitting "/{guid}/cameraDescription/displayName" on '/' gives an empty element 0
            // before the leading slash, so element 1 is the GUID, with braces if they were sent;
            // Guid.Parse accepts both forms, and the regex has already fixed the shape.
            return Guid.Parse(pathElements[1]);
        }
    }
}
