/*
 * Builds the failure reply that matches a request's type, so a faulted command or query still gets
 * its usual result type, now carrying the fault. The command or query id is copied in so the
 * caller can pair the reply with its request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Domain.Messages;
using Ixdalin.Foundation.Domain.Services;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Commands;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Queries;

namespace Ixdalin.Vms.WorkstationMonitoring.Infrastructure.DomainModel.Services
{
    public class FaultResponseFactory : IFaultResponseFactory
    {
        public object CreateFaultResponse<TMessage>(TMessage requestMessage, Fault fault) where TMessage : IDomainMessage
        {
            return requestMessage switch
            {
                SessionGroupCommand cmd => SessionGroupCommandResult.New(cmd.CommandId, Result.FromFailure<Fault>(fault)),
                GetSessionGroups query => GetSessionGroupsResult.New(query.QueryId, Result.FromFailure<IReadOnlyDictionary<Guid, SessionGroupInfo>, Fault>(fault)),
                _ => throw new NotSupportedException($"The message of type '{requestMessage.GetType()}' is not supported.")
            };
        }
    }
}
