/*
 * Prints a scale on landscape pages by drawing a title and then the fretboard, tab and notation
 * controls, in that order, each once. Three flags record which sections are done across successive
 * OnPrintPage calls and are reset in OnBeginPrint. A section that does not fit below earlier ones
 * therefore moves to the next page. Pages outside the requested range still go through the layout
 * but are not drawn, so the page breaks are the same for any range.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;

namespace Quaveza
{
    public class ScalePrinter : PrintDocument
    {
        private FretboardControl _fretboardControl;
        private TabControl _tabControl;
        private NotationControl _notationControl;

        private bool _didFretboard;
        private bool _didTab;
        private bool _didNotation;

        private string _scaleName;
        private int _pageNum;
        public ScalePrinter(FretboardControl fretboardControl, TabControl tabControl,
            NotationControl notationControl, string scaleName)
        {
            this._fretboardControl = fretboardControl;
            this._tabControl = tabControl;
            this._notationControl = notationControl;
            this._scaleName = scaleName;
            this.DefaultPageSettings.Landscape = true;
        }

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            _pageNum = 0;

            _didFretboard = false;
            _didTab = false;
            _didNotation = false;

            base.OnBeginPrint(e);
        }
        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle r = e.MarginBounds;
            _pageNum++;
            int toPage = e.PageSettings.PrinterSettings.ToPage;

            // Stays false until a section is placed on this page. The first section on a page is
            // therefore always drawn, shrunk to the remaining height if needed, rather than being
            // pushed forward page after page.
            bool allowMorePages = false;

            // render to screen and printer
            bool render = (_pageNum >= e.PageSettings.PrinterSettings.FromPage && _pageNum <= toPage)
                          || toPage == 0;

            // A ToPage of 0 counts as no range being set, so every page is drawn.
            if (render)
            {
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                using (Font font = new Font(FontFamily.GenericSerif, 20)) {
                    SizeF titleSize = g.MeasureString(_scaleName, font, r.Width);
                    // The title sits just above the margin rectangle, in the top margin, so the
                    // sections can start at r.Top.
                    RectangleF titleRect = new RectangleF(r.Left, r.Top - titleSize.Height, r.Width, titleSize.Height);
                    g.DrawString(_scaleName, font, SystemBrushes.WindowText, titleRect, sf);
                }
                sf.Dispose();
            }
            base.OnPrintPage(e);

            int top = r.Top;

            if (!_didFretboard)
            {
                // The fretboard's height comes from the available width, and it is placed on the
                // first page without a fit check.
                int heightUsed = _fretboardControl.ComputeHeight(r.Width);
                if (render) 
                {
                    Rectangle bounds = new Rectangle(r.Left, top, r.Width, heightUsed);
                    _fretboardControl.DoPaint(new PaintEventArgs(g, bounds), bounds, false);
                }
                top += heightUsed;
                _didFretboard = true;
                allowMorePages = true;
            }
            if (!_didTab)
            {
                int heightAvailable = _tabControl.Height;

                // If the tab does not fit under a section already on this page, this page ends and
                // the tab starts the next one.
                if (top + heightAvailable > r.Bottom)
                {
                    if (allowMorePages)
                    {
                        e.HasMorePages = true;
                        return;
                    }
                    else
                    {
                        heightAvailable = r.Bottom - top;
                    }
                }

                if (render)
                {
                    _tabControl.DoPaint(g, new Rectangle(r.Left, top, r.Width, heightAvailable));
                }
                top += heightAvailable;
                _didTab = true;
                allowMorePages = true;
            }
            if (!_didNotation)
            {
                int heightAvailable = _notationControl.Height;

                if (top + heightAvailable > r.Bottom)
                {
                    if (allowMorePages)
                    {
                        e.HasMorePages = true;
                        return;
                    }
                    else
                    {
                        heightAvailable = r.Bottom - top;
                    }
                }
                // Caps the notation at the space left on the page.
                heightAvailable = Math.Min(heightAvailable, r.Bottom - top);

                if (render) 
                {
                    _notationControl.DoPaint(g, new Rectangle(r.Left, top, r.Width, heightAvailable));
                }
                top += heightAvailable;
                _didNotation = true;
                allowMorePages = true;
            }

            // Reaching this point means all three sections have been placed.
            e.HasMorePages = false;
        }
        protected override void OnEndPrint(PrintEventArgs e)
        {
            base.OnEndPrint(e);
        }

    }
}
