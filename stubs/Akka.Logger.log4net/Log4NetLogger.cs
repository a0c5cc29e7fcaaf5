// Stand-in for Akka.Logger.log4net, written from how the REST configuration API service names it
// (akka.loggers = ["Akka.Logger.log4net.Log4NetLogger, Akka.Logger.log4net"]): a logger actor that
// hands Akka's log events to the log4net logger named after each event's source.
using Akka.Actor;
using Akka.Event;
using log4net;

namespace Akka.Logger.log4net
{
    public class Log4NetLogger : ReceiveActor
    {
        public Log4NetLogger()
        {
            Receive<Error>(e => Log(e).Error(e.Message, e.Cause));
            Receive<Warning>(e => Log(e).Warn(e.Message));
            Receive<Info>(e => Log(e).Info(e.Message));
            Receive<Debug>(e => Log(e).Debug(e.Message));
            Receive<InitializeLogger>(_ => Sender.Tell(new LoggerInitialized()));
        }

        private static ILog Log(LogEvent logEvent) => LogManager.GetLogger(logEvent.LogClass ?? typeof(Log4NetLogger));
    }
}
