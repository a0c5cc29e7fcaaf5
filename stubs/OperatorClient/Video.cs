// Stand-in for video decoding and rendering: a camera's stream "starts" shortly after it is opened, and every frame
// is a placeholder painted from what it is given (camera name, the live or playback time, the PTZ position or
// dewarp view when there is one, and a box when VCA overlays are on). VideoView shows the frames in a Control.
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Ixdalin.Vms.Client.OpClient.VideoComp
{
    /// <summary>Paints placeholder frames of one camera.</summary>
    public class FramePainter
    {
        public static readonly Size FrameSize = new Size(640, 480);

        public string CameraName { get; set; }

        /// <summary>The time of the frame shown now (UTC).</summary>
        public Func<DateTime> Clock { get; set; } = () => DateTime.UtcNow;

        public string Caption { get; set; } = "LIVE";

        /// <summary>An extra line, e.g. the PTZ position or dewarp view.</summary>
        public Func<string> Details { get; set; } = () => null;

        public bool VcaOverlaysVisible { get; set; }

        /// <summary>The current frame as a picture; its time is returned too.</summary>
        public Bitmap Render(out DateTime time)
        {
            time = Clock();
            var bitmap = new Bitmap(FrameSize.Width, FrameSize.Height);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                Paint(graphics, new Rectangle(Point.Empty, FrameSize), time);
            }

            return bitmap;
        }

        public void Paint(Graphics graphics, Rectangle bounds, DateTime time)
        {
            graphics.FillRectangle(Brushes.DimGray, bounds);
            if (CameraName == null)
            {
                return;
            }

            using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(8f, bounds.Height / 20f)))
            {
                var line = font.GetHeight(graphics);
                graphics.DrawString(CameraName, font, Brushes.White, bounds.Left + 8, bounds.Top + 8);
                graphics.DrawString(Caption + " " + time.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"), font, Brushes.White, bounds.Left + 8, bounds.Top + 8 + line);
                graphics.DrawString(Details() ?? string.Empty, font, Brushes.White, bounds.Left + 8, bounds.Top + 8 + 2 * line);
            }

            if (VcaOverlaysVisible)
            {
                using (var pen = new Pen(Color.Yellow, 3))
                {
                    graphics.DrawRectangle(pen, bounds.Left + bounds.Width / 3, bounds.Top + bounds.Height / 3, bounds.Width / 3, bounds.Height / 3);
                }
            }
        }
    }

    /// <summary>Shows a painter's frames, repainted four times a second.</summary>
    public class VideoView : Control
    {
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 250 };

        public VideoView(FramePainter painter)
        {
            Painter = painter;
            DoubleBuffered = true;
            timer.Tick += (s, e) => Invalidate();
            timer.Start();
        }

        public FramePainter Painter { get; }

        protected override void OnPaint(PaintEventArgs e)
        {
            Painter.Paint(e.Graphics, ClientRectangle, Painter.Clock());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                timer.Dispose();
            }

            base.Dispose(disposing);
        }
    }

    /// <summary>A camera's stream: Started is raised once its first frame is decoded (after 200 ms).</summary>
    public class VideoStream : IDisposable
    {
        private readonly System.Threading.Timer timer;

        public VideoStream(string networkAddress)
        {
            NetworkAddress = networkAddress;
            timer = new System.Threading.Timer(_ => Started?.Invoke(this, EventArgs.Empty), null, 200, Timeout.Infinite);
        }

        public event EventHandler Started;

        public string NetworkAddress { get; }

        public void Dispose() => timer.Dispose();
    }
}
