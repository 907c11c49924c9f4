using System.Drawing;
using System.Windows.Forms;

namespace Quaveza
{
    /// <summary>
    /// A button with a drop-down part at its right edge: a click there shows the
    /// ContextMenuStrip below the button instead of raising Click.
    /// </summary>
    public class SplitButton : Button
    {
        private const int splitWidth = 12;

        private bool showSplit;
        private bool splitPressed;

        public bool ShowSplit
        {
            get { return showSplit; }
            set
            {
                showSplit = value;
                Invalidate();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            splitPressed = showSplit && ContextMenuStrip != null && e.Button == MouseButtons.Left
                && e.X >= Width - splitWidth;
            if (splitPressed)
            {
                ContextMenuStrip.Show(this, new Point(0, Height));
                return;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // The button was never pressed for a click on the split part, so no Click follows.
            if (splitPressed)
            {
                splitPressed = false;
                return;
            }
            base.OnMouseUp(e);
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);
            if (showSplit)
            {
                int x = Width - splitWidth;
                int y = Height / 2;
                Graphics g = pevent.Graphics;
                g.DrawLine(SystemPens.ControlDark, x, 4, x, Height - 5);
                Point[] arrow = { new Point(x + 3, y - 1), new Point(x + 9, y - 1), new Point(x + 6, y + 2) };
                g.FillPolygon(Enabled ? SystemBrushes.ControlText : SystemBrushes.GrayText, arrow);
            }
        }
    }
}
