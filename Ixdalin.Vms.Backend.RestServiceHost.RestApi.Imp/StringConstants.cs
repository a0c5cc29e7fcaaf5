/*
 * Fixed texts for the REST host's error responses, log lines and console messages. Texts with {0},
 * {1} or {2} are composite format strings. Their argument count must match the slots, and a
 * literal brace in any of them would have to be doubled.
 */
namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp;

internal static class StringConstants {
    public const string ContentLengthHeaderRequiredError = "Config API refuses to accept the request without a defined Content-Length.";
    public const string ContentLengthParsingError = "Config API is not able to parse Content-Length header.";
    public const string ErrorConflictingChanges = "Request could not be completed because it conflicts with changes to a resource that were made by an earlier request. Resolve the conflict and resubmit the request";
    public const string ErrorControllerTypeUnknown = "Controller type unknown: '{0}'";
    /// <summary>
    /// {0} is the requested entity id. One message covers both a missing entity and a missing
    /// device permission.
    /// </summary>
    public const string ErrorEntityIdNotFound = "An entity with ID '{0}' is not present in the repository, or the user has no device permission for it.";
    /// <summary>
    /// In this and the next three certificate messages, {0} is the port.
    /// </summary>
    public const string ErrorFailedToBindCertificateToPort = "Failed to bind certificate to a port {0}.";
    public const string ErrorFailedToCheckCertificateBoundToPort = "Failed to check certificate bound to a port {0}.";
    public const string ErrorFailedToDeleteCertificateBindingForPort = "Failed to delete certificate binding for a port {0}.";
    public const string ErrorFailedToGetCertificateInfoFromPort = "Failed to get certificate info from a port {0}.";
    public const string ErrorFailedToInitializeHttpApi = "Failed to initialize HTTP API.";
    public const string ErrorGetByIdNotAllowed = "The requested resource does not support HTTP method 'GET' with id parameter.";
    public const string ErrorMissingAuthorizationInformation = "Missing authorization information";
    /// <summary>
    /// {0} is the allowed maximum, not the number of operations received.
    /// </summary>
    public const string ErrorNumberOfPatchOperationsExceededMaximum = "Number of patch operations exceeds the maximum number ({0}) of operations in a single PATCH request.";
    public const string ErrorPreconditionRequired = "This request is required to be conditional by the usage of \"If-Match\" request header";
    public const string ErrorServerUnavailable = "Server is temporarily unable to handle the request. This may be due to the server being overloaded, being down for maintenance or otherwise unreachable. Make sure that the BVMS Central Server is up and running, come back later or contact the system administrator.";
    public const string ErrorServiceConfigurationFailed = "Service configuration failed";
    /// <summary>
    /// Takes three arguments in order: the rejected value, then the lower and upper bound. For
    /// value 15 and bounds 1 and 10 it reads "Value '15' out of range. Expected range: '1'..'10'".
    /// </summary>
    public const string ErrorValueOutOfRange = "Value '{0}' out of range. Expected range: '{1}'..'{2}'";
    public const string InvalidActivateConfigurationRequest = "The 'activate configuration' request was malformed and could not be parsed";
    public const string InvalidJsonPatchDocument = "The JSON patch document was malformed and could not be parsed";
    public const string InvalidJsonPatchOperation = "Invalid JsonPatch operation '{0}'";
    public const string InvalidJsonRequestMessage = "Invalid request format";
    public const string InvalidValueForPath = "The provided string '{0}' is an invalid path";
    public const string MalformedApiVersion = "API version is malformed or can not be parsed by the server.";
    /// <summary>
    /// The pattern shown is the 8-4-4-4-12 hex layout of a Guid, matching the Guid Id fields of the
    /// facade records.
    /// </summary>
    public const string MalformedId = "Malformed Id of requested entity, expected format 'XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX'";
    /// <summary>
    /// {0} is the rejected port value; the text says a default is used but does not name it.
    /// </summary>
    public const string MessageInvalidHttpsPortNumberUsingDefault = "Invalid HTTPS port number '{0}', using default";
    public const string MessageListeningOnHttpPortNumber = "Listening for HTTP requests on TCP port number: {0}";
    public const string MessageListeningOnHttpsPortNumber = "Listening for HTTPS requests on TCP port number: {0}";
    public const string MessagePressEnterToQuit = "Press <ENTER> to quit";
    public const string MessageServiceHasStartedListening = "'{0}' has started listening";
    public const string MessageServiceHasStoppedListening = "'{0}' has stopped listening";
    /// <summary>
    /// {0} is the limit in bytes, so 1048576 renders as "...maximum allowed size of 1048576 bytes."
    /// </summary>
    public const string RequestSizeExceedsMaximumAllowedSizeError = "The request's content length exceeds the maximum allowed size of {0} bytes.";
    public const string MoreThenOneEntityFound = "More then 1 entity found";
    public const string MoreTheOneItemFound = "More then 1 item found";
    public const string OperationNotSupported = "The '{0}' operation is not supported";
    public const string TextDataExpected = "Text Data is expected in the body";
    /// <summary>
    /// Refers to the RequestedState field carried by the SwitchVirtualInput body.
    /// </summary>
    public const string RequestedStateExpected = "Requested state is expected in the body";
    public const string UnexpectedServerError = "Server encountered an unexpected error when processing your request";
    /// <summary>
    /// Two slots: {0} is the request URI and {1} the API version the request asked for.
    /// </summary>
    public const string UnsupportedApiVersion = "The HTTP resource that matches the request URI '{0}' does not support the API version '{1}'.";
    /// <summary>
    /// The media type appears here as literal text, separate from
    /// HttpResponseConstants.MediaTypeNameApplicationJson, so changing one does not change the
    /// other.
    /// </summary>
    public const string UnsupportedMediaType = "Server supports patch document of media type 'application/json' only.";
    /// <summary>
    /// {0} is an input number, unlike ErrorEntityIdNotFound, which takes an id.
    /// </summary>
    public const string ErrorVirtualInputNotFound = "An entity with input number '{0}' is not present in the repository, or the user has no device permission for it";
    public const string EmptyCommandMessage = "Command content is empty";
    public const string EmptyJsonValidationMessage = "Empty JSON patch request";
    /// <summary>
    /// The cap of 10 is written into the text rather than passed as an argument, so changing the
    /// limit means editing this string too.
    /// </summary>
    public const string CountOfDataStringsExceeded = "Count of data strings, to be send to the virtual input, could not exceed 10 strings";
    public const string CameraNameValidationMessage = "Invalid camera name";
}
