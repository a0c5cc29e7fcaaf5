/*
 * String codes put into error responses. With nameof, each value equals its constant's name, so
 * NotFound yields "NotFound". Renaming a constant therefore changes the code that clients receive.
 */
namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.ExceptionHandling;

public static class ErrorCodes
{
    // HTTP error codes
    public const string Unavailable = nameof(Unavailable);
    public const string Unauthenticated = nameof(Unauthenticated);
    public const string Unauthorized = nameof(Unauthorized);
    public const string MaxClientsReached = nameof(MaxClientsReached);
    public const string Disabled = nameof(Disabled);
    public const string Conflict = nameof(Conflict);
    public const string NotFound = nameof(NotFound);
    /// <summary>
    /// This is the one code whose value differs from its name: clients receive "UnexpectedError",
    /// not "InternalServerError".
    /// </summary>
    public const string InternalServerError = "UnexpectedError";
    public const string PreconditionRequired = nameof(PreconditionRequired);
    public const string RequestEntityTooLarge = nameof(RequestEntityTooLarge);
    public const string UnsupportedMediaType = nameof(UnsupportedMediaType);
    public const string UnprocessableEntity = nameof(UnprocessableEntity);
    public const string BadRequest = nameof(BadRequest);
    public const string ContentLengthHeaderRequired = nameof(ContentLengthHeaderRequired);
    public const string UnsupportedApiVersion = nameof(UnsupportedApiVersion);
    public const string MalformedApiVersion = nameof(MalformedApiVersion);
}
