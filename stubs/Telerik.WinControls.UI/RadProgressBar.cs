// Stand-in for Telerik UI for WinForms' RadProgressBar, which no registry serves here: a plain
// Control with only the members that ObtaLor uses. It paints the filled share Value1/Maximum and,
// when ShowProgressIndicators is on, the percentage.
namespace Telerik.WinControls.UI {
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class RadProgressBar : Control, ISupportInitialize {
        int value1;

        // Set from the download's worker thread: it only stores the value, as a repaint asked
        // from that thread throws inside Mono's X11 driver.
        public int Maximum { get; set; }

        public bool ShowProgressIndicators { get; set; }

        public int Value1 {
            get { return value1; }
            set { value1 = value; Invalidate(); }
        }

        public void BeginInit() { }

        public void EndInit() { }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            int percent = Maximum > 0 ? (int)(100L * value1 / Maximum) : 0;
            e.Graphics.Clear(SystemColors.Window);
            e.Graphics.FillRectangle(SystemBrushes.Highlight, 0, 0, Width * percent / 100, Height);
            e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, Width - 1, Height - 1);
            if (ShowProgressIndicators)
                TextRenderer.DrawText(e.Graphics, percent + "%", Font, ClientRectangle, SystemColors.ControlText);
        }
    }
}
