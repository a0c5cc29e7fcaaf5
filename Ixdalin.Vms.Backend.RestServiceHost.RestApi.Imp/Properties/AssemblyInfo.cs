using System.Runtime.InteropServices;

// RestApiService tags its HTTP.sys certificate binding with this id.
[assembly: Guid("5b0f3c2e-8d7a-4f61-9c3b-2a6e1d4f7b90")]

// log4net reads its configuration from the exe's config file on first use.
[assembly: log4net.Config.XmlConfigurator(Watch = false)]
