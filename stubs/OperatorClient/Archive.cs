// Stand-in for the recording archive and the export encoding: an export job writes one placeholder file per
// camera ("<name>_<camera>.<mp4|mov>", describing the camera and the time span) in ten timed steps, reports its
// progress from 0 to 100, can be cancelled, and ends with the cameras that failed, were cancelled or succeeded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Ixdalin.Vms.Client.OpClient.Export
{
    public class ExportJob
    {
        private const int Steps = 10;
        private readonly string extension;
        private readonly IList<KeyValuePair<Guid, string>> cameras;
        private readonly DateTime start, end;
        private readonly string folder, name;
        private volatile bool cancelled;

        public ExportJob(string extension, IList<KeyValuePair<Guid, string>> cameras, DateTime start, DateTime end, string folder, string name)
        {
            this.extension = extension;
            this.cameras = cameras;
            this.start = start;
            this.end = end;
            this.folder = folder;
            this.name = name;
        }

        public event Action<int> ProgressChanged;

        /// <summary>Failed, cancelled and succeeded camera ids.</summary>
        public event Action<IList<Guid>, IList<Guid>, IList<Guid>> Completed;

        public void Start() => new Thread(Run) { IsBackground = true, Name = "Export " + name }.Start();

        public void Cancel() => cancelled = true;

        public static string FileName(string name, string camera, string extension)
        {
            var invalid = Path.GetInvalidFileNameChars();
            return new string((name + "_" + camera).Select(c => invalid.Contains(c) ? '_' : c).ToArray()) + "." + extension;
        }

        private void Run()
        {
            var failed = new List<Guid>();
            var canceled = new List<Guid>();
            var succeeded = new List<Guid>();
            var done = 0;
            ProgressChanged?.Invoke(0);
            foreach (var camera in cameras)
            {
                if (cancelled)
                {
                    canceled.Add(camera.Key);
                    continue;
                }

                var path = Path.Combine(folder ?? string.Empty, FileName(name, camera.Value, extension));
                try
                {
                    if (end <= start)
                    {
                        throw new ArgumentException("The end is not after the start.");
                    }

                    using (var writer = new StreamWriter(path, false, Encoding.UTF8))
                    {
                        writer.WriteLine("Placeholder {0} export of '{1}' from {2:o} to {3:o}", extension.ToUpperInvariant(), camera.Value, start, end);
                        for (var step = 1; step <= Steps && !cancelled; step++)
                        {
                            Thread.Sleep(100);
                            writer.WriteLine("segment {0}: {1:o}", step, start.AddTicks((end - start).Ticks * step / Steps));
                            ProgressChanged?.Invoke((++done) * 100 / (Steps * cameras.Count));
                        }
                    }

                    if (cancelled)
                    {
                        File.Delete(path);
                        canceled.Add(camera.Key);
                    }
                    else
                    {
                        succeeded.Add(camera.Key);
                    }
                }
                catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is ArgumentException || exception is NotSupportedException)
                {
                    failed.Add(camera.Key);
                }
            }

            ProgressChanged?.Invoke(100);
            Completed?.Invoke(failed, canceled, succeeded);
        }
    }
}
