using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Versioning
{
    /// <summary>Reads the API version a request asks for; throws on a malformed one.</summary>
    public interface IApiVersionReader
    {
        Version ReadApiVersion(HttpRequestMessage request);
    }

    public interface IApiVersionWriter
    {
        void WriteApiVersion(HttpResponseMessage response, Version version, IEnumerable<Version> versionsSupported);
    }
}
