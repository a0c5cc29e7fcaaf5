/*
 * Exports recordings of chosen cameras to mp4 or mov files. ExporterFactory hands each new
 * Exporter its file extension and the SDK state factory. The Exporter collects cameras through
 * AddCamera; StartExportAsync then builds a single ExportJob over them and relays the job's
 * progress and completion as the public events. The job field holds the running export, and it is
 * cleared on completion so that a later start is allowed and Cancel has something to reach.
 * AddCamera, StartExportAsync and the factory methods all run inside
 * ExceptionHandling.ThrowOnError with the current state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixdalin.Vms.Client.OpClient.Export;

namespace Ixdalin.Vms.CameoSdk.Core
{
    internal class ExporterFactory : IExporterFactory
    {
        private readonly Func<ISdkStateProvider> state;

        public ExporterFactory(Func<ISdkStateProvider> state)
        {
            this.state = state;
        }

        public IExporter CreateMp4Exporter() => ExceptionHandling.ThrowOnError(state(), () => new Exporter("mp4", state));

        public IExporter CreateMovExporter() => ExceptionHandling.ThrowOnError(state(), () => new Exporter("mov", state));
    }

    /// <summary>Exports the added cameras' recordings into one file per camera; one export at a time.</summary>
    internal class Exporter : IExporter
    {
        private readonly string extension;
        private readonly Func<ISdkStateProvider> state;
        /// <summary>
        /// Can hold the same camera more than once; duplicates are merged by device id when the
        /// export starts.
        /// </summary>
        private readonly List<ICamera> cameras = new List<ICamera>();
        /// <summary>
        /// Non-null only from a start until the job's Completed event.
        /// </summary>
        private ExportJob job;

        public Exporter(string extension, Func<ISdkStateProvider> state)
        {
            this.extension = extension;
            this.state = state;
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<ExportCompleteEventArgs> ExportComplete;

        public void AddCamera(ICamera camera)
        {
            // A null camera is rejected with ArgumentNullException, thrown inside the ThrowOnError
            // call.
            ExceptionHandling.ThrowOnError(state(), () => cameras.Add(camera ?? throw new ArgumentNullException(nameof(camera))));
        }

        /// <summary>Returns at once; an export that cannot be written or an end before the start ends as failed.</summary>
        public void StartExportAsync(DateTime startUtc, DateTime endUtc, string folder, string name)
        {
            ExceptionHandling.ThrowOnError(state(), () =>
            {
                // One export per exporter: a second start before Completed throws
                // CameoSdkException.
                if (job != null)
                {
                    throw new CameoSdkException("An export is running.");
                }

                // Keyed by DeviceId alone, keeping the first camera for each id. Two cameras whose
                // device id is the same but whose server ids differ are therefore exported once.
                var byId = cameras.GroupBy(c => c.Id.DeviceId).ToDictionary(g => g.Key, g => g.First());
                // The job receives only (device id, display name) pairs, not the camera objects.
                job = new ExportJob(extension, byId.Select(c => new KeyValuePair<Guid, string>(c.Key, c.Value.DisplayName)).ToList(),
                    startUtc, endUtc, folder, name);
                // The job's percentage becomes ProgressPercentage, with no user state.
                job.ProgressChanged += percent => ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(percent, null));
                job.Completed += (failed, canceled, succeeded) =>
                {
                    // Cleared before ExportComplete is raised, so a handler can start the next
                    // export.
                    job = null;
                    // The job reports device ids, and byId maps them back to the ICamera objects
                    // that were added.
                    ExportComplete?.Invoke(this, new ExportCompleteEventArgs(failed.Select(id => byId[id]).ToList(),
                        canceled.Select(id => byId[id]).ToList(), succeeded.Select(id => byId[id]).ToList()));
                };
                job.Start();
            });
        }

        public void Cancel()
        {
            // Does nothing when no export is running.
            job?.Cancel();
        }
    }
}
