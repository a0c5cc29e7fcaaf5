/*
 * A small control that drives an SDK player. Init asks the SDK's control factory for a player,
 * loads the seek picker with the player's current time, applies the chosen speed, and enables the
 * control only when a player exists. Button clicks and the speed list call Play, Pause, Seek and
 * Speed, each wrapped so that failures are logged. A half-second timer redraws the time, play
 * state and speed. The picker works in local time: the player's times are converted to local for
 * display and back to UTC for Seek.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    /// <summary>Play, pause, seek and speed of the SDK's player that the playback cameo follows.</summary>
    public class MediaPlayerControl : UserControl
    {
        private readonly Button buttonPlay;
        private readonly Button buttonPause;
        private readonly Button buttonSeek;
        private readonly DateTimePicker dateTimePickerSeek;
        private readonly ComboBox comboBoxSpeed;
        private readonly Label labelTime;
        private readonly Timer timer;

        public MediaPlayerControl()
        {
            buttonPlay = new Button { Text = "Play", Location = new Point(0, 0), Size = new Size(60, 23) };
            buttonPause = new Button { Text = "Pause", Location = new Point(64, 0), Size = new Size(60, 23) };
            comboBoxSpeed = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(130, 1), Size = new Size(60, 21) };
            // Speed factors are stored as boxed doubles, so SelectedItem casts straight back to
            // double. Setting SelectedItem to 1.0 finds the matching boxed item through Equals.
            comboBoxSpeed.Items.AddRange(new object[] { 0.25, 0.5, 1.0, 2.0, 4.0, 8.0 });
            comboBoxSpeed.SelectedItem = 1.0;
            dateTimePickerSeek = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm:ss", Location = new Point(0, 30), Size = new Size(160, 20) };
            buttonSeek = new Button { Text = "Seek", Location = new Point(166, 29), Size = new Size(60, 23) };
            labelTime = new Label { Location = new Point(0, 60), Size = new Size(340, 16), Name = "labelTime" };
            buttonPlay.Click += (s, e) => Logger.LogOnError(() => Player.Play());
            buttonPause.Click += (s, e) => Logger.LogOnError(() => Player.Pause());
            buttonSeek.Click += (s, e) => Logger.LogOnError(() => Player.Seek(dateTimePickerSeek.Value.ToUniversalTime()));
            // Player is null until Init provides one, so a speed change before then is ignored.
            comboBoxSpeed.SelectedIndexChanged += (s, e) => Logger.LogOnError(() => { if (Player != null) Player.Speed = (double)comboBoxSpeed.SelectedItem; });
            Controls.AddRange(new Control[] { buttonPlay, buttonPause, comboBoxSpeed, dateTimePickerSeek, buttonSeek, labelTime });
            // A Windows Forms timer, so Tick runs on the UI thread every 500 ms.
            timer = new Timer { Interval = 500 };
            timer.Tick += (s, e) => ShowTime();
            Size = new Size(349, 93);
        }

        /// <summary>Null without an SDK.</summary>
        public IPlayer Player { get; private set; }

        public void Init(ICameoSdk sdk)
        {
            // A null sdk or a failing CreatePlayer both leave Player null; each Init replaces the
            // previous player.
            Player = sdk == null ? null : Logger.LogOnError(() => sdk.ControlFactory.CreatePlayer());
            if (Player != null)
            {
                dateTimePickerSeek.Value = Player.CurrentTime.ToLocalTime();
                // Pushes the current list choice to the new player so the two agree.
                Player.Speed = (double)comboBoxSpeed.SelectedItem;
            }

            Enabled = Player != null;
            // The timer runs only while a player exists. Without one, the ShowTime call below
            // clears the label.
            timer.Enabled = Player != null;
            ShowTime();
        }

        private void ShowTime()
        {
            // Example: a playing player at speed 2 shows its local time, "playing" and "x2".
            labelTime.Text = Player == null ? string.Empty
                : string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} x{2}", Player.CurrentTime.ToLocalTime(), Player.IsPlaying ? "playing" : "paused", Player.Speed);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is not in Controls, so it is disposed here explicitly.
                timer.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
