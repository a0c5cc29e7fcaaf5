/*
 * Starts the REST API host either as a Windows service or, when any argument equals /console
 * ignoring case, as an interactive console process. Both paths use the same RestApiService
 * instance: service mode hands it to the service control manager, while console mode calls its
 * start and stop methods directly and waits for Enter between them.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp
{
    internal static class Program
    {
        static void Main(string[] args)
        {
            // ToLower makes the match case-insensitive, so /CONSOLE also selects console mode, and
            // the flag may appear at any position in args.
            var asConsoleApplication = args.Any(arg => CommandLineArgs.Console == arg.ToLower());
            RestApiService service = new RestApiService();
            if (asConsoleApplication)
            {
                RunAsConsoleApplication(service);
            }
            else
            {
                RunAsWindowsService(service);
            }
        }

        private static void RunAsWindowsService(RestApiService service)
        {
            ServiceBase[] ServicesToRun =
            {
                service
            };
            ServiceBase.Run(ServicesToRun);
        }

        private static void RunAsConsoleApplication(RestApiService service)
        {
            // The color is saved first so the finally block can restore it even when starting the
            // service throws.
            var originalTextColor = Console.ForegroundColor;
            try
            {
                Console.ForegroundColor = ConsoleColor.White;
                Console.WriteLine();
                service.StartAsConsoleApplication();
                Console.WriteLine("'{0}' has started listening", nameof(RestApiService));
                Console.WriteLine();
                Console.WriteLine("Press <ENTER> to quit");
                // Blocks until Enter is pressed; the stop call runs only after that, so the
                // listener stays up for the whole wait.
                Console.ReadLine();
                service.StopConsoleApplication();
                Console.WriteLine("'{0}' has stopped listening", nameof(RestApiService));
            }
            finally
            {
                Console.ForegroundColor = originalTextColor;
            }
        }

        private static class CommandLineArgs
        {
            public const string Console = "/console";
        }
    }
}
