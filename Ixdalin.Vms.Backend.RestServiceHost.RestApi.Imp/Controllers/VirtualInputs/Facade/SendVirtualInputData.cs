/*
 * Body for sending text strings to a virtual input under an external alarm id.
 */
using System.Collections.Generic;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers.VirtualInputs.Facade;

public record SendVirtualInputData(long ExternalAlarmId, IEnumerable<string> Data);
