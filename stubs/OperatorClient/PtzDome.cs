// Stand-in for the PTZ dome of a camera: its pan, tilt and zoom change at the set speeds while a move is held and
// stop at zero speed; focus and iris likewise. Presets store and recall positions; aux commands are recorded. One
// dome per camera for the process; a dome locked by another operator refuses control and names that operator.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Ixdalin.Vms.Client.OpClient.Ptz.PtzController.Controller
{
    public class PtzDome
    {
        private static readonly Dictionary<Guid, PtzDome> Domes = new Dictionary<Guid, PtzDome>();
        private readonly Timer timer;
        private readonly Dictionary<int, double[]> presets = new Dictionary<int, double[]>();
        private int panSpeed, tiltSpeed, zoomSpeed, focusSpeed, irisSpeed;

        private PtzDome(string lockedBy)
        {
            LockedBy = lockedBy;
            timer = new Timer(_ => Step());
            for (var i = 1; i <= 4; i++)
            {
                presets[i] = null;
            }
        }

        public static PtzDome Of(Guid cameraId, string lockedBy)
        {
            lock (Domes)
            {
                return Domes.TryGetValue(cameraId, out var dome) ? dome : Domes[cameraId] = new PtzDome(lockedBy);
            }
        }

        /// <summary>The operator holding the dome, or null.</summary>
        public string LockedBy { get; }

        /// <summary>Degrees 0..360, -90..0; zoom 1..30.</summary>
        public double Pan { get; private set; }
        public double Tilt { get; private set; }
        public double Zoom { get; private set; } = 1;
        public double Focus { get; private set; } = 50;
        public double Iris { get; private set; } = 50;
        public string LastCommand { get; private set; }

        public IDictionary<int, string> PresetNames
        {
            get
            {
                var names = new Dictionary<int, string>();
                lock (presets)
                {
                    foreach (var preset in presets)
                    {
                        names[preset.Key] = "Preset " + preset.Key + (preset.Value == null ? " (empty)" : string.Empty);
                    }
                }

                return names;
            }
        }

        public IDictionary<int, string> AuxCommands { get; } = new Dictionary<int, string>
        {
            { 1, "Wiper" }, { 2, "Washer" }, { 3, "Light on" }, { 4, "Light off" }
        };

        /// <summary>Speeds -100..100 (clamped); all zero stops the dome.</summary>
        public void SetSpeeds(int? pan = null, int? tilt = null, int? zoom = null, int? focus = null, int? iris = null)
        {
            lock (presets)
            {
                panSpeed = Clamp(pan ?? panSpeed);
                tiltSpeed = Clamp(tilt ?? tiltSpeed);
                zoomSpeed = Clamp(zoom ?? zoomSpeed);
                focusSpeed = Clamp(focus ?? focusSpeed);
                irisSpeed = Clamp(iris ?? irisSpeed);
                var moving = panSpeed != 0 || tiltSpeed != 0 || zoomSpeed != 0 || focusSpeed != 0 || irisSpeed != 0;
                timer.Change(moving ? 0 : Timeout.Infinite, 100);
            }
        }

        public void SavePreset(int number)
        {
            lock (presets)
            {
                presets[number] = new[] { Pan, Tilt, Zoom };
            }
        }

        /// <summary>False for a preset never saved.</summary>
        public bool MoveToPreset(int number)
        {
            lock (presets)
            {
                if (!presets.TryGetValue(number, out var position) || position == null)
                {
                    return false;
                }

                Pan = position[0];
                Tilt = position[1];
                Zoom = position[2];
                return true;
            }
        }

        /// <summary>False for a command the dome does not know.</summary>
        public bool Command(int number)
        {
            if (!AuxCommands.ContainsKey(number))
            {
                return false;
            }

            LastCommand = AuxCommands[number];
            return true;
        }

        public override string ToString() => string.Format("Pan {0:0.0} Tilt {1:0.0} Zoom {2:0.0}x Focus {3:0} Iris {4:0} Aux {5}", Pan, Tilt, Zoom, Focus, Iris, LastCommand ?? "-");

        // Every 100 ms full speed moves 3 degrees, 0.5x zoom, 2 focus/iris steps.
        private void Step()
        {
            lock (presets)
            {
                Pan = ((Pan + panSpeed * 0.03) % 360 + 360) % 360;
                Tilt = Math.Max(-90, Math.Min(0, Tilt + tiltSpeed * 0.03));
                Zoom = Math.Max(1, Math.Min(30, Zoom + zoomSpeed * 0.005));
                Focus = Math.Max(0, Math.Min(100, Focus + focusSpeed * 0.02));
                Iris = Math.Max(0, Math.Min(100, Iris + irisSpeed * 0.02));
            }
        }

        private static int Clamp(int speed) => Math.Max(-100, Math.Min(100, speed));
    }
}
