/*
 * Implements the SDK's video controls: a factory, a cameo that shows one camera live or in
 * playback, a virtual playback clock, and PTZ control. Most public calls run their work inside
 * ExceptionHandling.ThrowOnError, with the state provider read at call time. A cameo opens one
 * VideoStream per camera. When that stream starts, it moves its content state on the GUI thread
 * through the dispatcher. A playback cameo follows its Player's StateChanged events. Ptz checks
 * the dome's lock before each control action.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Ixdalin.Frontend.Framework.Common;
using Ixdalin.Vms.Client.OpClient.Ptz.PtzController.Controller;
using Ixdalin.Vms.Client.OpClient.VideoComp;

namespace Ixdalin.Vms.CameoSdk.Core
{
    internal class ControlFactory : IControlFactory
    {
        /// <summary>
        /// A delegate, so each call sees whichever provider the SDK holds at that moment.
        /// </summary>
        private readonly Func<ISdkStateProvider> state;
        private readonly IGuiThreadDispatcher dispatcher;

        public ControlFactory(Func<ISdkStateProvider> state, IGuiThreadDispatcher dispatcher)
        {
            this.state = state;
            this.dispatcher = dispatcher;
        }

        public IPlayer CreatePlayer() => ExceptionHandling.ThrowOnError(state(), () => new Player());

        public IVideoCameoControl CreateLiveCameoControl() => ExceptionHandling.ThrowOnError(state(), () => new VideoCameoControl(state, dispatcher, null));

        public IVideoCameoControl CreatePlaybackCameoControl(IPlayer player)
        {
            // The cast throws InvalidCastException for any IPlayer that is not this Player class.
            // A null player passes the cast and then throws ArgumentNullException inside
            // ThrowOnError.
            return ExceptionHandling.ThrowOnError(state(), () => new VideoCameoControl(state, dispatcher, (Player)player ?? throw new ArgumentNullException(nameof(player))));
        }
    }

    /// <summary>
    /// A cameo showing one camera, live or following a player. Its content state goes NoCamera, Connecting, then
    /// Live (or Playback/Paused with the player) once the stream delivers (raised on the GUI thread); a fisheye
    /// camera then offers dewarping.
    /// </summary>
    internal class VideoCameoControl : IVideoCameoControl4
    {
        private readonly Func<ISdkStateProvider> state;
        private readonly IGuiThreadDispatcher dispatcher;
        /// <summary>
        /// Null for a live cameo, whose stream state is then always Live.
        /// </summary>
        private readonly Player player;
        private readonly FramePainter painter = new FramePainter();
        private VideoView view;
        private VideoStream stream;
        private Camera camera;

        public VideoCameoControl(Func<ISdkStateProvider> state, IGuiThreadDispatcher dispatcher, Player player)
        {
            this.state = state;
            this.dispatcher = dispatcher;
            this.player = player;
            if (player != null)
            {
                // In playback the painter shows the player's time and a caption.
                painter.Clock = () => player.CurrentTime;
                painter.Caption = "PLAYBACK";
                player.StateChanged += (s, e) =>
                {
                    // The state follows the player only once the cameo already shows Playback or
                    // Paused. A player change while Connecting or with no camera leaves the state
                    // alone.
                    if (ContentState == ContentState.Playback || ContentState == ContentState.Paused)
                    {
                        SetState(StreamState);
                    }
                };
            }
        }

        public event EventHandler<ContentStateChangedEventArgs> ContentStateChanged;
        public event EventHandler DewarpingAvailable;

        public ContentState ContentState { get; private set; }

        public IDewarp Dewarp { get; private set; }

        public bool VcaOverlaysVisible
        {
            get => painter.VcaOverlaysVisible;
            set => ExceptionHandling.ThrowOnError(state(), () => painter.VcaOverlaysVisible = value);
        }

        /// <summary>
        /// Live without a player. Otherwise Playback or Paused, depending on player.IsPlaying.
        /// </summary>
        private ContentState StreamState => player == null ? ContentState.Live : player.IsPlaying ? ContentState.Playback : ContentState.Paused;

        public Control UIControl()
        {
            // Creates a view on the first call and again after the view has been disposed.
            // Otherwise it returns the same view.
            return ExceptionHandling.ThrowOnError(state(), () => view == null || view.IsDisposed ? view = new VideoView(painter) : view);
        }

        /// <summary>Null shows no camera.</summary>
        public void SetCamera(ICamera newCamera)
        {
            ExceptionHandling.ThrowOnError(state(), () =>
            {
                // The previous stream is closed and Dewarp cleared before the new camera is set,
                // so nothing from the old camera stays visible.
                stream?.Dispose();
                stream = null;
                Dewarp = null;
                camera = (Camera)newCamera;
                painter.CameraName = camera?.DisplayName;
                if (camera == null)
                {
                    painter.Details = () => null;
                    SetState(ContentState.NoCamera);
                    return;
                }

                // Only PTZ cameras get a dome, carrying its lock owner. The details line shows the
                // dome's text, or nothing.
                var dome = camera.Data.Ptz ? PtzDome.Of(camera.Data.Id, camera.Data.PtzLockedBy) : null;
                painter.Details = () => dome?.ToString();
                SetState(ContentState.Connecting);
                // The local opened captures this exact stream, so its Started handler can tell
                // later whether it is still current.
                var opened = stream = new VideoStream(camera.NetworkAddress);
                // BeginInvoke queues the state change and the DewarpingAvailable event onto the
                // GUI thread.
                opened.Started += (s, e) => dispatcher.BeginInvoke(() => OnStreamStarted(opened));
            });
        }

        private void OnStreamStarted(VideoStream started)
        {
            // A stream replaced by a later SetCamera may still report Started. Comparing it with
            // the current stream drops that late event.
            if (started != stream)
            {
                return;
            }

            SetState(StreamState);
            // Only fisheye cameras get a Dewarp. For other cameras it stays null and
            // DewarpingAvailable is not raised.
            if (camera.Data.Fisheye)
            {
                var dewarper = new FisheyeDewarper();
                Dewarp = new Dewarp(dewarper, dewarper);
                // The text is rebuilt each time the painter asks, so it shows the controller's
                // current pan, tilt and zoom.
                painter.Details = () => string.Format("{0} pan {1:0.00} tilt {2:0.00} view {3:0.00}", Dewarp.ViewMode, Dewarp.DewarpController.Pan,
                    Dewarp.DewarpController.Tilt, Dewarp.DewarpController.Zoom);
                DewarpingAvailable?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The picture shown now and its time; null without a camera.</summary>
        public ISnapshotInfo GetSnapshot()
        {
            return ExceptionHandling.ThrowOnError(state(), () =>
            {
                if (camera == null)
                {
                    return null;
                }

                // Render gives back the drawn image and, through time, the moment that picture
                // belongs to.
                var image = painter.Render(out var time);
                return new SnapshotInfo(image, time);
            });
        }

        public IDictionary<string, string> GetAdditionalData()
        {
            // A new dictionary on each call. Without a camera the camera and address entries are
            // empty strings.
            return ExceptionHandling.ThrowOnError(state(), () => new Dictionary<string, string>
            {
                { "Camera", camera?.DisplayName ?? string.Empty },
                { "Network address", camera?.NetworkAddress ?? string.Empty },
                { "Content state", ContentState.ToString() },
                { "Time (UTC)", painter.Clock().ToString("yyyy-MM-dd HH:mm:ss") },
                { "Speed", player == null ? "live" : player.Speed.ToString() },
                { "Frame size", FramePainter.FrameSize.Width + "x" + FramePainter.FrameSize.Height }
            });
        }

        private void SetState(ContentState newState)
        {
            // Events fire only on a real change, so setting the same state again raises nothing.
            if (ContentState != newState)
            {
                ContentState = newState;
                ContentStateChanged?.Invoke(this, new ContentStateChangedEventArgs(newState));
            }
        }

        private class SnapshotInfo : ISnapshotInfo
        {
            public SnapshotInfo(Image image, DateTime imageTime)
            {
                Image = image;
                ImageTime = imageTime;
            }

            public Image Image { get; }
            public DateTime ImageTime { get; }
        }
    }

    /// <summary>
    /// The playback position: it runs at Speed while playing (never past now) and stands while paused. It starts
    /// five minutes ago, paused.
    /// </summary>
    internal class Player : IPlayer
    {
        private readonly object sync = new object();
        /// <summary>
        /// The position starts five minutes before creation and stays there until Play, since a
        /// paused player returns the anchor.
        /// </summary>
        private DateTime anchor = DateTime.UtcNow.AddMinutes(-5);
        private DateTime anchorTakenAt = DateTime.UtcNow;
        private double speed = 1;

        public event EventHandler StateChanged;

        public bool IsPlaying { get; private set; }

        public DateTime CurrentTime
        {
            get
            {
                lock (sync)
                {
                    var now = DateTime.UtcNow;
                    // While playing, the time is anchor + elapsed × speed, capped at now. With an
                    // anchor of 10:00:00 and 60 s elapsed at speed 2, this gives 10:02:00, or now
                    // if that is earlier.
                    var time = IsPlaying ? anchor.AddTicks((long)((now - anchorTakenAt).Ticks * speed)) : anchor;
                    return time > now ? now : time;
                }
            }
        }

        public double Speed
        {
            get => speed;
            set => Change(() => speed = value);
        }

        public void Play() => Change(() => IsPlaying = true);

        public void Pause() => Change(() => IsPlaying = false);

        public void Seek(DateTime time) => Change(() => anchor = time.ToUniversalTime());

        private void Change(Action change)
        {
            lock (sync)
            {
                // Rebasing the anchor on the current position before each change keeps time
                // continuous. A new speed applies only from this moment, Play and Pause don't
                // jump, and Seek then overwrites the anchor. CurrentTime takes sync again, which
                // Monitor allows on the same thread.
                anchor = CurrentTime;
                anchorTakenAt = DateTime.UtcNow;
                change();
            }

            // Raised outside the lock, so handlers that read CurrentTime do not run while it is
            // held. It fires even when the value did not change.
            StateChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The dome of a PTZ camera; control of a dome locked by another operator throws PtzLockedCameoSdkException.</summary>
    internal class Ptz : IPtz, IPtzSettings, IPtzControl
    {
        private readonly PtzDome dome;
        private readonly Func<ISdkStateProvider> state;

        public Ptz(PtzDome dome, Func<ISdkStateProvider> state)
        {
            this.dome = dome;
            this.state = state;
        }

        public IPtzSettings PtzSettings => this;
        public IPtzControl PtzControl => this;
        /// <summary>
        /// Reading presets and aux commands only checks the SDK state, not the dome's lock.
        /// </summary>
        public IDictionary<int, string> PredefinedPositions => ExceptionHandling.ThrowOnError(state(), () => dome.PresetNames);
        public IDictionary<int, string> AuxCommands => ExceptionHandling.ThrowOnError(state(), () => dome.AuxCommands);

        public void Move(int panSpeed, int tiltSpeed) => Control(() => dome.SetSpeeds(pan: panSpeed, tilt: tiltSpeed));
        public void Zoom(int speed) => Control(() => dome.SetSpeeds(zoom: speed));
        public void Focus(int speed) => Control(() => dome.SetSpeeds(focus: speed));
        public void Iris(int speed) => Control(() => dome.SetSpeeds(iris: speed));
        public void PanTiltZoom(int panSpeed, int tiltSpeed, int zoomSpeed) => Control(() => dome.SetSpeeds(panSpeed, tiltSpeed, zoomSpeed));
        public void SavePredefinedPosition(int number) => Control(() => dome.SavePreset(number));

        /// <summary>
        /// MoveToPreset returns false for a number that was never saved, and this becomes a
        /// CameoSdkException.
        /// </summary>
        public void MoveToPredefinedPosition(int number) => Control(() =>
        {
            if (!dome.MoveToPreset(number))
            {
                throw new CameoSdkException("Predefined position " + number + " has not been saved.");
            }
        });

        public void CallCommand(int number) => Control(() =>
        {
            if (!dome.Command(number))
            {
                throw new CameoSdkException("Aux command " + number + " is unknown.");
            }
        });

        private void Control(Action action)
        {
            ExceptionHandling.ThrowOnError(state(), () =>
            {
                // The lock is checked at each call, so a dome locked after this object was built
                // still refuses control.
                if (dome.LockedBy != null)
                {
                    throw new PtzLockedCameoSdkException(dome.LockedBy);
                }

                action();
            });
        }
    }
}
