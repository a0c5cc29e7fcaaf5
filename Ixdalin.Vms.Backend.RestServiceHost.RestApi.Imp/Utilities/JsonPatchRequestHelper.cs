/*
 * Parses a JSON Patch document, given as a JSON array, into (operation, path, value) tuples. Each
 * element must be an object with non-empty op and path strings and an op that names a
 * JsonPatchOperation member, ignoring case. Add, replace and test must also carry a value. Parsing
 * stops at the first bad element and returns its BadRequest fault, so callers get either every
 * operation or none. Paths are not checked here; callers such as the camera validator do that.
 */
using System;
using System.Collections.Generic;
using Ixdalin.Foundation.Core;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model;
using Newtonsoft.Json.Linq;
using static Ixdalin.Foundation.Core.Fault;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities
{
    internal static class JsonPatchRequestHelper
    {
        /// <summary>
        /// The operations in document order; a null or empty document, or the first malformed operation,
        /// gives a BadRequest fault.
        /// </summary>
        public static Result<IEnumerable<(JsonPatchOperation op, string path, string value)>, Fault> ParseJsonPatchRequest(JArray jsonPatchRequest)
        {
            if (jsonPatchRequest == null || jsonPatchRequest.Count == 0)
            {
                return Create(WellKnownFaults.BadRequest, "Empty JSON patch request");
            }

            var operations = new List<(JsonPatchOperation op, string path, string value)>();
            foreach (var jsonPatchOperation in jsonPatchRequest)
            {
                // Elements that are not objects, such as a bare string or number, are rejected
                // before any property lookup.
                var operation = jsonPatchOperation.Type == JTokenType.Object
                    ? GetPatchOperation(jsonPatchOperation)
                    : Create(WellKnownFaults.BadRequest, StringConstants.InvalidJsonPatchDocument);
                if (operation.IsFailure)
                {
                    return operation.Failure;
                }

                operations.Add(operation.Value);
            }

            return operations;
        }

        private static Result<(JsonPatchOperation op, string path, string value), Fault> GetPatchOperation(JToken jsonPatchOperation)
        {
            // The indexer is case-sensitive, so "Op" is not found; a missing property gives null
            // through the ?. and is caught by the checks below.
            string operation = jsonPatchOperation[Attributes.op]?.Value<string>();
            string path = jsonPatchOperation[Attributes.path]?.Value<string>();
            string value = jsonPatchOperation[Attributes.value]?.Value<string>();

            // op and path must be non-empty.
            if (string.IsNullOrEmpty(operation) || string.IsNullOrEmpty(path))
            {
                return Create(
                    WellKnownFaults.BadRequest,
                    StringConstants.InvalidJsonPatchDocument);
            }

            // Case is ignored, so "replace", "Replace" and "REPLACE" all parse to the same member.
            if (!Enum.TryParse(operation, true, out JsonPatchOperation op))
            {
                return Create(
                    WellKnownFaults.BadRequest,
                    $"Invalid JsonPatch operation '{operation}'");
            }

            // Only add, replace and test carry a value. It only has to be present, so an empty
            // string passes as a value.
            if (value == null && (op == JsonPatchOperation.Add || op == JsonPatchOperation.Replace || op == JsonPatchOperation.Test))
            {
                return Create(
                    WellKnownFaults.BadRequest,
                    StringConstants.InvalidJsonPatchDocument);
            }

            return (op, path, value);
        }

        /// <summary>
        /// Each constant's value is its own name, so the lookups use exactly "op", "path" and
        /// "value".
        /// </summary>
        private class Attributes
        {
            public const string op = nameof(op);
            public const string path = nameof(path);
            public const string value = nameof(value);
        }
    }
}
