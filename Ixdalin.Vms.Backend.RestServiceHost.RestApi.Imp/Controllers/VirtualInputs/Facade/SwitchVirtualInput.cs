/*
 * Request to switch the virtual input with the given id to a requested state.
 */
using System;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.VirtualInputs.Facade;

public record SwitchVirtualInput(Guid Id, string RequestedState);
