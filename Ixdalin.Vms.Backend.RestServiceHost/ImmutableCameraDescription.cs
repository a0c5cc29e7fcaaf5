/*
 * Pairs a camera id with its description and builds changed copies from a list of field patches,
 * leaving the instance it starts from untouched. The conversions to and from CameraInfo keep the
 * id.
 */
using System;
using System.Collections.Generic;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Cameras;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp
{
    /// <summary>A camera's description that a patch changes field by field into a new one.</summary>
    public sealed class ImmutableCameraDescription
    {
        public ImmutableCameraDescription(Guid id, CameraDescription description)
        {
            Id = id;
            Description = description ?? throw new ArgumentNullException(nameof(description));
        }

        public Guid Id { get; }

        public CameraDescription Description { get; }

        /// <summary>Applies the fields in order; an unknown field or an invalid value throws ArgumentException.</summary>
        public ImmutableCameraDescription With(IEnumerable<(string fieldName, string fieldValue)> fields)
        {
            // An empty patch list returns this same instance.
            var result = this;
            foreach (var (fieldName, fieldValue) in fields)
            {
                // displayName is the only field accepted. A throw partway through the list
                // discards the copies built so far.
                if (fieldName != "displayName")
                    throw new ArgumentException($"The field '{fieldName}' cannot be changed", nameof(fields));
                // Null, empty or whitespace-only names are rejected.
                if (string.IsNullOrWhiteSpace(fieldValue))
                    throw new ArgumentException("Invalid camera name", nameof(fields));
                // Each copy is built from this instance's Description, not from result. With
                // several displayName entries only the last one counts, so [(displayName, A),
                // (displayName, B)] yields B.
                result = new ImmutableCameraDescription(Id, new CameraDescription(fieldValue, Description.NetworkAddress, Description.VideoInputNumber));
            }

            return result;
        }

        public CameraInfo ToCameraInfo() => new CameraInfo(Id, Description);
    }

    public static class CameraInfoExtensions
    {
        public static ImmutableCameraDescription ToImmutableCameraDescription(this CameraInfo cameraInfo)
            => new ImmutableCameraDescription(cameraInfo.Id, cameraInfo.CameraDescription);
    }
}
