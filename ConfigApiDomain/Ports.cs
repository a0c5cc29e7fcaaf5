/*
 * Defines the ports between the configuration API and the Central Server services. Each command or
 * query is wrapped in a TransportEnvelope together with the caller's credentials and handed to
 * ICameraService, IConfigActivationService or IVirtualInputService. The answer is a Result that
 * holds either a Fault or a reply carrying a checksum. Query replies wrap their payload in
 * ChecksumReply, while commands return only the checksum after the change, in
 * CommandReplyMetadata. Paged list queries carry QueryParameters, and the id-based forms leave
 * them null. Constructors and factories that take sequences copy them to arrays, so later changes
 * to the caller's collection do not reach the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Foundation.Core;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Authentication;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Cameras;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Cameras.Events;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.VirtualInputs;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.ActivationService.Commands;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Commands;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Queries;
using Newtonsoft.Json;

namespace Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports
{
    /// <summary>A command or query with the credentials of the caller it is made for.</summary>
    public sealed class TransportEnvelope<T>
    {
        /// <summary>
        /// Neither argument is checked, so a null transport or null credentials pass through
        /// unchanged.
        /// </summary>
        public TransportEnvelope(T transport, Credentials credentials)
        {
            Transport = transport;
            Credentials = credentials;
        }

        public T Transport { get; }

        public Credentials Credentials { get; }

        /// <summary>
        /// Combines the payload type's short name with the credentials' own ToString. For example,
        /// an UpdateCameras envelope with Basic credentials for operator prints UpdateCameras for
        /// Basic(operator).
        /// </summary>
        public override string ToString() => $"{typeof(T).Name} for {Credentials}";
    }

    /// <summary>A query reply with the checksum of the data it was read from (sent as ETag).</summary>
    public sealed class ChecksumReply<T>
    {
        public ChecksumReply(T payload, string checksum)
        {
            Payload = payload;
            Checksum = checksum;
        }

        public T Payload { get; }

        public string Checksum { get; }
    }

    /// <summary>
    /// Lets callers write ChecksumReply.Create(reply, checksum) and have T inferred from the
    /// payload instead of naming it.
    /// </summary>
    public static class ChecksumReply
    {
        public static ChecksumReply<T> Create<T>(T payload, string checksum) => new ChecksumReply<T>(payload, checksum);
    }

    /// <summary>The reply to a command: the checksum of the data after it.</summary>
    public sealed class CommandReplyMetadata
    {
        public CommandReplyMetadata(string checksum)
        {
            Checksum = checksum;
        }

        public string Checksum { get; }
    }

    public sealed class QueryParameters
    {
        public QueryParameters(int pageSize, int pageNumber)
        {
            PageSize = pageSize;
            PageNumber = pageNumber;
        }

        public int PageSize { get; }

        /// <summary>Counted from 1.</summary>
        public int PageNumber { get; }

        /// <summary>
        /// Neither the factory nor the constructor checks the values. Apply skips (PageNumber - 1)
        /// * PageSize items and takes up to PageSize. With size 10 and page 3 it yields the items
        /// at indices 20 to 29, fewer if the source ends sooner, and none once the page lies past
        /// the end.
        /// </summary>
        public static QueryParameters FromPageSizeAndPageNumber(int pageSize, int pageNumber) => new QueryParameters(pageSize, pageNumber);

        /// <summary>The page of the items.</summary>
        public IEnumerable<T> Apply<T>(IEnumerable<T> items) => items.Skip((PageNumber - 1) * PageSize).Take(PageSize);
    }

    /// <summary>
    /// Handlers return a task, so the handling of each camera event can be awaited.
    /// </summary>
    public delegate Task AsyncDomainEventHandler(CameraEvent domainEvent);
}

namespace Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService
{
    public sealed class CameraInfo
    {
        public CameraInfo(Guid id, CameraDescription cameraDescription)
        {
            Id = id;
            CameraDescription = cameraDescription;
        }

        public Guid Id { get; }

        public CameraDescription CameraDescription { get; }
    }

    /// <summary>
    /// Every operation takes an envelope, so the caller's credentials go with each request, and
    /// every operation answers with a Result whose failure side is a Fault.
    /// </summary>
    public interface ICameraService
    {
        /// <summary>
        /// Updates the cameras listed in the command and returns the checksum of the data
        /// afterwards.
        /// </summary>
        Task<Result<CommandReplyMetadata, Fault>> ExecuteCommandAsync(TransportEnvelope<UpdateCameras> commandEnvelope);

        /// <summary>
        /// The two query overloads differ only by the envelope's type argument, so the compiler
        /// picks one from the query type.
        /// </summary>
        Task<Result<ChecksumReply<GetCameraByIdReply>, Fault>> ExecuteQueryAsync(TransportEnvelope<GetCameraById> queryEnvelope);

        Task<Result<ChecksumReply<ListAllCamerasReply>, Fault>> ExecuteQueryAsync(TransportEnvelope<ListAllCameras> queryEnvelope);
    }
}

namespace Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Commands
{
    public sealed class UpdateCameras
    {
        public UpdateCameras(IEnumerable<CameraInfo> cameraInfos)
        {
            // ToArray copies the sequence once, so a lazy or later-modified source cannot change
            // the command. A null sequence throws ArgumentNullException.
            CameraInfos = cameraInfos?.ToArray() ?? throw new ArgumentNullException(nameof(cameraInfos));
        }

        public IEnumerable<CameraInfo> CameraInfos { get; }
    }
}

namespace Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Queries
{
    public sealed class GetCameraById
    {
        public GetCameraById(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }
    }

    public sealed class GetCameraByIdReply
    {
        public GetCameraByIdReply(CameraInfo cameraInfo)
        {
            CameraInfo = cameraInfo;
        }

        public CameraInfo CameraInfo { get; }
    }

    /// <summary>One page of the cameras, or the cameras with the given ids.</summary>
    public sealed class ListAllCameras
    {
        /// <summary>
        /// Paged form: CameraIds stays null.
        /// </summary>
        public ListAllCameras(QueryParameters queryParameters)
            : this(queryParameters, null)
        {
        }

        /// <summary>
        /// Id form: the ids are copied and QueryParameters stays null. A null sequence throws
        /// before the private constructor runs.
        /// </summary>
        public ListAllCameras(IEnumerable<Guid> cameraIds)
            : this(null, cameraIds?.ToArray() ?? throw new ArgumentNullException(nameof(cameraIds)))
        {
        }

        /// <summary>
        /// Newtonsoft.Json deserializes through this private constructor and matches its parameters
        /// to the properties by name, so whichever of the two fields was set survives a round trip.
        /// </summary>
        [JsonConstructor]
        private ListAllCameras(QueryParameters queryParameters, Guid[] cameraIds)
        {
            QueryParameters = queryParameters;
            CameraIds = cameraIds;
        }

        public QueryParameters QueryParameters { get; }

        /// <summary>
        /// The paged constructor leaves this null, so a non-null value marks a query built from
        /// ids.
        /// </summary>
        public Guid[] CameraIds { get; }
    }

    public sealed class ListAllCamerasReply
    {
        public ListAllCamerasReply(IEnumerable<CameraInfo> cameraInfos, int totalResults)
        {
            CameraInfos = cameraInfos?.ToArray() ?? throw new ArgumentNullException(nameof(cameraInfos));
            // Counts every matching camera, not just the ones on this page. With 25 cameras and
            // pages of 10, the third page holds 5 infos while TotalResults is 25.
            TotalResults = totalResults;
        }

        public IEnumerable<CameraInfo> CameraInfos { get; }

        /// <summary>All cameras the query covers, on every page.</summary>
        public int TotalResults { get; }
    }
}

namespace Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.ActivationService
{
    public interface IConfigActivationService
    {
        /// <summary>
        /// Activation exists only as a command and is answered, like the others, with the checksum
        /// after it runs.
        /// </summary>
        Task<Result<CommandReplyMetadata, Fault>> ExecuteCommandAsync(TransportEnvelope<ActivateConfiguration> activateConfiguration);
    }
}

namespace Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.ActivationService.Commands
{
    public sealed class ActivateConfiguration
    {
        public ActivateConfiguration(string configLabel, bool forceActivation)
        {
            // A label is required and null throws, while ForceActivation is passed through
            // unchanged.
            ConfigLabel = configLabel ?? throw new ArgumentNullException(nameof(configLabel));
            ForceActivation = forceActivation;
        }

        public string ConfigLabel { get; }

        public bool ForceActivation { get; }
    }
}

namespace Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.VirtualInputService
{
    public sealed class VirtualInputInfo
    {
        public VirtualInputInfo(Guid id, VirtualInputDescription description)
        {
            Id = id;
            Description = description;
        }

        public Guid Id { get; }

        public VirtualInputDescription Description { get; }
    }

    public sealed class SwitchVirtualInput
    {
        /// <summary>
        /// RequestedState is stored unchecked, so any string reaches the service as given.
        /// </summary>
        public SwitchVirtualInput(Guid id, string requestedState)
        {
            Id = id;
            RequestedState = requestedState;
        }

        public Guid Id { get; }

        public string RequestedState { get; }
    }

    public sealed class SendVirtualInputData
    {
        public SendVirtualInputData(Guid id, long externalAlarmId, IEnumerable<string> data)
        {
            Id = id;
            ExternalAlarmId = externalAlarmId;
            // Unlike the reply constructors here, a null data sequence is not rejected; it becomes
            // an empty array.
            Data = data?.ToArray() ?? new string[0];
        }

        public Guid Id { get; }

        public long ExternalAlarmId { get; }

        public IEnumerable<string> Data { get; }
    }

    /// <summary>One page of the virtual inputs, or those with the given ids or input numbers.</summary>
    public sealed class ListAllVirtualInputs
    {
        /// <summary>
        /// Paged form: both filter arrays stay null.
        /// </summary>
        public ListAllVirtualInputs(QueryParameters queryParameters)
            : this(queryParameters, null, null)
        {
        }

        /// <summary>
        /// Newtonsoft.Json builds instances through this private constructor, so a query filtered
        /// by ids or input numbers keeps that filter after deserialization.
        /// </summary>
        [JsonConstructor]
        private ListAllVirtualInputs(QueryParameters queryParameters, Guid[] entityIds, int[] inputNumbers)
        {
            QueryParameters = queryParameters;
            EntityIds = entityIds;
            InputNumbers = inputNumbers;
        }

        public QueryParameters QueryParameters { get; }

        public Guid[] EntityIds { get; }

        public int[] InputNumbers { get; }

        /// <summary>
        /// Copies the ids, so later changes to the caller's array do not reach the query. A null
        /// array throws from ToArray.
        /// </summary>
        public static ListAllVirtualInputs FromEntityIds(Guid[] entityIds) => new ListAllVirtualInputs(null, entityIds.ToArray(), null);

        /// <summary>
        /// Works like FromEntityIds, but for input numbers.
        /// </summary>
        public static ListAllVirtualInputs FromInputNumbers(int[] inputNumbers) => new ListAllVirtualInputs(null, null, inputNumbers.ToArray());
    }

    public sealed class ListAllVirtualInputsReply
    {
        public ListAllVirtualInputsReply(IEnumerable<VirtualInputInfo> virtualInputInfos, int totalResults)
        {
            // Copies the infos and throws ArgumentNullException on null. TotalResults counts all
            // matches, as it does for cameras.
            VirtualInputInfos = virtualInputInfos?.ToArray() ?? throw new ArgumentNullException(nameof(virtualInputInfos));
            TotalResults = totalResults;
        }

        public IEnumerable<VirtualInputInfo> VirtualInputInfos { get; }

        public int TotalResults { get; }
    }

    /// <summary>
    /// Switching a state and sending data are both commands. Their overloads differ only by the
    /// envelope type, and both return the checksum after the change.
    /// </summary>
    public interface IVirtualInputService
    {
        Task<Result<CommandReplyMetadata, Fault>> ExecuteCommandAsync(TransportEnvelope<SwitchVirtualInput> commandEnvelope);

        Task<Result<CommandReplyMetadata, Fault>> ExecuteCommandAsync(TransportEnvelope<SendVirtualInputData> commandEnvelope);

        Task<Result<ChecksumReply<ListAllVirtualInputsReply>, Fault>> ExecuteQueryAsync(TransportEnvelope<ListAllVirtualInputs> queryEnvelope);
    }
}
