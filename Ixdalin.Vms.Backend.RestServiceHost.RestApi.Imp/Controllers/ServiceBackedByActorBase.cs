/*
 * Base for services that forward requests to an actor selection with Ask and return Result values
 * instead of throwing. Replies pass through unchanged; an Ask timeout becomes an Unavailable fault
 * that carries the stack trace, and other non-critical exceptions become faults through
 * Fault.FromException. Each request gets a new correlation id, which ties together its debug log
 * lines for the request, any exception and the result. The Ask and graceful stop timeouts are read
 * in seconds from application settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Akka.Actor;
using Ixdalin.Foundation.Core;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports;
using log4net;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers
{
    internal abstract class ServiceBackedByActorBase
    {
        protected readonly TimeSpan AskTimeout;
        protected readonly ActorSelection actorSelection;
        protected abstract ILog Logger { get; }

        protected ServiceBackedByActorBase(ActorSelection actorSelection)
            : this(actorSelection, TimeSpan.FromSeconds(Properties.Settings.Default.AskTimeout))
        {
        }
        /// <summary>
        /// Not used in this class; derived classes use it when stopping actors they own, as the
        /// camera service does on Dispose.
        /// </summary>
        protected readonly TimeSpan GracefulStopTimeout = TimeSpan.FromSeconds(Properties.Settings.Default.GracefuleStopTimeout);

        protected ServiceBackedByActorBase(ActorSelection actorSelection, TimeSpan askTimeout)
        {
            this.actorSelection = actorSelection ?? throw new ArgumentNullException(nameof(actorSelection));

            AskTimeout = askTimeout;
        }

        protected internal Task<Result<CommandReplyMetadata, Fault>> ExecuteCommandImplAsync(object command)
        {
            return SafeExecuteAsync(command, async () =>
            {
                // The target actor must reply with exactly this Result type; the same holds for
                // queries with their TValue.
                return await actorSelection.Ask<Result<CommandReplyMetadata, Fault>>(command, AskTimeout).ConfigureAwait(false);
            });
        }

        protected internal Task<Result<TValue, Fault>> ExecuteQueryImplAsync<TValue>(object query)
        {
            return SafeExecuteAsync(query, async () =>
            {
                return await actorSelection.Ask<Result<TValue, Fault>>(query, AskTimeout).ConfigureAwait(false);
            });
        }

        private async Task<Result<TResult, Fault>> SafeExecuteAsync<TResult>(object request, Func<Task<Result<TResult, Fault>>> resultSelector)
        {
            var correlationId = Guid.NewGuid();
            Logger.DebugFormat("[{1}] Execute: {0}", request, correlationId);

            Result<TResult, Fault> result;
            try
            {
                result = await resultSelector().ConfigureAwait(false);
            }
            catch (AskTimeoutException timeoutException)
            {
                LogException(ExceptionToString<TResult>(timeoutException), correlationId, ref request);

                result = Fault.Create
                (
                    code: WellKnownFaults.Unavailable,
                    reason: "Server is temporarily unable to handle the request. This may be due to the server being overloaded, being down for maintenance or otherwise unreachable. Make sure that the BVMS Central Server is up and running, come back later or contact the system administrator.",
                    details: timeoutException.StackTrace
                );
            }
            catch (Exception ex) when (!ex.IsCritical())
            {
                LogException(ex.ToString(), correlationId, ref request);

                result = Fault.FromException(ex);
            }

            Logger.DebugFormat("[{1}]-> result: {0}", result, correlationId);
            return result;
        }

        private void LogException(string exception, Guid correlationId, ref object request)
        {
            // With debug on, the line carries the correlation id so it matches the Execute and
            // result lines; otherwise it is logged at Info without the id.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"[{correlationId}] {request} -> exception: {exception}");
            }
            else
            {
                Logger.Info($" {request} -> exception: {exception}");
            }

        }
        /// <summary>
        /// Lists the exception and its inner chain, each numbered from 0 with type and message. A
        /// timeout with one inner exception gives "(0) OuterType: \"a\" (1) InnerType: \"b\" ",
        /// ending in a space.
        /// </summary>
        internal static string ExceptionToString<TResult>(Exception exception)
        {
            var list = new List<Exception> { exception };

            var current = exception;
            while (current.InnerException != null)
            {
                current = current.InnerException;
                list.Add(current);
            }

            // The accumulator carries the builder and a running index, so each exception gets the
            // next number as the fold moves down the chain.
            var result = list.Aggregate(new { Builder = new StringBuilder(), Index = 0 }, (acc, next) =>
            {
                var builder = acc.Builder;
                var index = acc.Index;
                builder.Append($"({index}) {next.GetType()}: \"{next.Message}\" ");
                return new { Builder = builder, Index = index + 1 };
            }).Builder;

            return result.ToString();
        }
    }
}
