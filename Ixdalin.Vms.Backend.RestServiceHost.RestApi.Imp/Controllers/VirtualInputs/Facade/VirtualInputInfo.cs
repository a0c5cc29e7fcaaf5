/*
 * REST-facing view of a virtual input, with its id, display name, input number and state as text.
 */
using System;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.VirtualInputs.Facade;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.VirtualInputs.Facade;

public record VirtualInputInfo(Guid Id, string DisplayName, int InputNumber, string State);
