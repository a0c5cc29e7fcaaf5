/*
 * Defines the immutable data carried by the configuration API: two kinds of caller credentials,
 * the fault ids both sides share, the camera and virtual input descriptions, and the camera event.
 * Each type only stores what its constructor receives. The only checks are that the username and
 * the bearer token are not null. The credential types override ToString so that their text shows
 * the scheme, plus the username for Basic, and never includes the password part or the token.
 */
using System;

namespace Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Authentication
{
    /// <summary>What the caller presented; the Central Server checks it.</summary>
    public abstract class Credentials
    {
    }

    /// <summary>
    /// Holds the two parts of a Basic value. The username is required, while the second part is
    /// stored exactly as given, null included.
    /// </summary>
    public sealed class BasicCredentials : Credentials
    {
        public BasicCredentials(string username, string additionalBvmsInfo)
        {
            Username = username ?? throw new ArgumentNullException(nameof(username));
            AdditionalBvmsInfo = additionalBvmsInfo;
        }

        public string Username { get; }

        /// <summary>The password part of the Basic value.</summary>
        public string AdditionalBvmsInfo { get; }

        /// <summary>
        /// Shows only the username, so the text of these credentials, or of an envelope holding
        /// them, leaves the password part out, for example Basic(operator).
        /// </summary>
        public override string ToString() => $"Basic({Username})";
    }

    public sealed class BearerTokenCredentials : Credentials
    {
        public BearerTokenCredentials(string bearerToken)
        {
            BearerToken = bearerToken ?? throw new ArgumentNullException(nameof(bearerToken));
        }

        public string BearerToken { get; }

        /// <summary>
        /// Prints the scheme alone, so ToString never exposes the token itself.
        /// </summary>
        public override string ToString() => "Bearer";
    }
}

namespace Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model
{
    /// <summary>Fault ids both sides know; each value equals its name.</summary>
    public static class WellKnownFaults
    {
        /// <summary>
        /// Because nameof yields the identifier, renaming a constant also changes the id that is
        /// exchanged.
        /// </summary>
        public const string BadRequest = nameof(BadRequest);
        public const string Conflict = nameof(Conflict);
        public const string PreconditionRequired = nameof(PreconditionRequired);
        public const string Unavailable = nameof(Unavailable);
        public const string RequestEntityTooLarge = nameof(RequestEntityTooLarge);
        public const string UnsupportedMediaType = nameof(UnsupportedMediaType);
        public const string UnprocessableEntity = nameof(UnprocessableEntity);
        public const string UnsupportedApiVersion = nameof(UnsupportedApiVersion);
        public const string MalformedApiVersion = nameof(MalformedApiVersion);
        public const string Unauthenticated = nameof(Unauthenticated);
        public const string Unauthorized = nameof(Unauthorized);
        public const string MaxClientsReached = nameof(MaxClientsReached);
        public const string NotFound = nameof(NotFound);
        public const string Disabled = nameof(Disabled);
        public const string ValidationFailed = nameof(ValidationFailed);
        public const string UnexpectedError = nameof(UnexpectedError);
    }
}

namespace Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Cameras
{
    /// <summary>
    /// The values are stored unchecked: null strings and any input number are kept as passed.
    /// </summary>
    public sealed class CameraDescription
    {
        public CameraDescription(string displayName, string networkAddress, int videoInputNumber)
        {
            DisplayName = displayName;
            NetworkAddress = networkAddress;
            VideoInputNumber = videoInputNumber;
        }

        public string DisplayName { get; }

        public string NetworkAddress { get; }

        public int VideoInputNumber { get; }
    }
}

namespace Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Cameras.Events
{
    /// <summary>Published on the event stream when a camera changes.</summary>
    public class CameraEvent
    {
        public CameraEvent(Guid cameraId)
        {
            CameraId = cameraId;
        }

        public Guid CameraId { get; }
    }
}

namespace Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.VirtualInputs
{
    public sealed class VirtualInputDescription
    {
        /// <summary>
        /// The constructor does not enforce the two documented states, so any string, null
        /// included, is stored.
        /// </summary>
        public VirtualInputDescription(string state, string displayName, int inputNumber)
        {
            State = state;
            DisplayName = displayName;
            InputNumber = inputNumber;
        }

        /// <summary>STATE_ACTIVE or STATE_INACTIVE.</summary>
        public string State { get; }

        public string DisplayName { get; }

        public int InputNumber { get; }
    }
}
