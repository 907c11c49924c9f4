/*
 * Draws tablature for the run chosen on a FretboardControl: a line per string, a tab sign, string
 * labels, and one fret number for each entry of OnNotes, spaced evenly. Scalerated supplies the
 * board and, on its first call, the fretboard control, whose SelectionMoved event triggers a
 * repaint. DoPaint renders into another Graphics at given bounds. Roots are bold in the highlight
 * colour, and the note equal to HighlightedNote gets a yellow background.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Quaveza
{
	public class TabControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Inset of the staff ends; string labels are drawn to the left of it.
		/// </summary>
		private const int hMargin = 20;
		/// <summary>
		/// Space kept after the tab sign before the first note.
		/// </summary>
		private const int keySigWidth = 30;
		private const int defaultNStrings = 6;

		private FretBoard _fb = null;
		private FretboardControl _fretboardControl;
		private Bitmap _tabBitmap;
		private FretLocation _highlightedNote;
		private System.ComponentModel.Container components = null;

		public TabControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			// Loads tab.gif as a manifest resource scoped to this type's namespace; Dispose frees
			// it.
			_tabBitmap = new Bitmap(GetType(), "tab.gif");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				_tabBitmap.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Name = "TabControl";
			this.Size = new System.Drawing.Size(768, 160);
		}
		#endregion

		/// <summary>
		/// The board is replaced on every call, but the fretboard control is stored and subscribed
		/// to only on the first; a different fbc passed later is ignored.
		/// </summary>
		public void Scalerated(FretBoard fb, FretboardControl fbc)
		{
			_fb = fb;
			if(_fretboardControl == null)
			{
				_fretboardControl = fbc;
				fbc.SelectionMoved += new FretboardControl.SelectionMovedDelegate(fbc_SelectionMoved);
			}
			Invalidate();
		}

		public FretLocation HighlightedNote
		{
			get { return _highlightedNote; }
			set
			{
				// Compares references, so only a different instance causes a repaint.
				if (value == _highlightedNote) return;
				_highlightedNote = value;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			DoPaintNoTransform(e.Graphics, this.ClientRectangle);
		}

		/// <summary>
		/// Clips to bounds and moves the origin to their corner; unlike the fretboard version, it
		/// keeps HighlightedNote.
		/// </summary>
		internal void DoPaint(Graphics g, Rectangle bounds)
		{
			RectangleF clip = g.ClipBounds;
			g.SetClip(bounds);
			Matrix oldt = g.Transform;
			Matrix t = new Matrix();
			t.Translate(bounds.Left, bounds.Top, MatrixOrder.Append);
			g.Transform = t;
			DoPaintNoTransform(g, bounds);
			g.Transform = oldt;
			g.SetClip(clip);
			oldt.Dispose();
			t.Dispose();
		}

		private void DoPaintNoTransform(Graphics g, Rectangle bounds)
		{
			g.Clear(SystemColors.Window);
			int nStrings = _fb != null ? _fb.NumStrings : defaultNStrings;
			int vMargin;
			
			// E.g. height 160 with 6 strings: spacing 22, margin 80 - 55 = 25, so the strings run
			// from y 25 to 135.
			int vSpacing = bounds.Height/(nStrings+1);
			vMargin = bounds.Height/2 - (nStrings-1)*vSpacing/2;

			//paint left line
			g.DrawLine(SystemPens.WindowText,hMargin,vMargin,hMargin,bounds.Height);
			//paint right line
			g.DrawLine(SystemPens.WindowText,bounds.Width-hMargin,vMargin,bounds.Width-hMargin,bounds.Height);

			//paint string lines
			for(int i=0;i<nStrings;i++)
			{
				int y = vMargin+(vSpacing*i);
				g.DrawLine(SystemPens.WindowText,hMargin,y,bounds.Width-hMargin,y);
			}

			// paint tab symbol
			g.DrawImage(_tabBitmap, hMargin, vMargin+(nStrings-1)*vSpacing/2 - _tabBitmap.Height/2);

			if(_fb == null)
				return;

			//paint string labels
			using(Font labelFont = new Font(FontFamily.GenericSerif, vSpacing*5/6, GraphicsUnit.Pixel))
			{
				for(int currString=0; currString<nStrings;currString++)
				{
					string label = _fb.GetStringLabel(currString);
					SizeF labelSize = g.MeasureString(label, labelFont);
					// String 0 is drawn at the bottom, as on the fretboard.
					int ypos = (int)(vMargin + (nStrings-currString-1)*vSpacing - labelSize.Height/2f);
					RectangleF rect = new RectangleF(hMargin - labelSize.Width, ypos, labelSize.Width, labelSize.Height);
					g.DrawString(label, labelFont, SystemBrushes.WindowText, rect);
				}
			}

			FretLocation[] notes = _fretboardControl.OnNotes;
			int length = notes.Length;
			if (length == 0) return;
			// Notes share the width left after the tab-sign space and 2.5 margins. E.g. width 768
			// with 8 notes: 688/8 = 86, and the first note is at round(43 + 30) + 20 = 93.
			int noteSpacing = (int)Math.Round((bounds.Width - keySigWidth - (hMargin*2.5))/length);
			int hAdvance = (int)Math.Round(noteSpacing/2.0 + keySigWidth) + hMargin;
			// A descending scale starts at the rightmost slot; after each note, hAdvance moves by
			// noteSpacing times Dir's integer value.
			if(_fb.scale.Dir == Direction.Down)
				hAdvance += (length - 1)*noteSpacing;
			using(Font noteFont = new Font(FontFamily.GenericSansSerif, vSpacing, GraphicsUnit.Pixel))
			{
				using(Font rootNoteFont = new Font(noteFont, FontStyle.Bold))
				{
					foreach (FretLocation on in notes)
					{
						int noteStringIndex = on.StringIndex;
						int noteFretIndex = on.FretIndex;
						string showString = noteFretIndex.ToString();
						bool root = (_fb.GetNoteIndex(noteStringIndex, noteFretIndex) == 0);
						// Roots are measured with the bold font, so their box fits the wider text.
						SizeF size = g.MeasureString(showString, root? rootNoteFont : noteFont);
						int ypos = (int)(vMargin + (nStrings-noteStringIndex-1)*vSpacing - size.Height/2f);

						RectangleF rect = new RectangleF(hAdvance, ypos, size.Width, size.Height);

						// The fill also clears the string line behind the number.
						if (HighlightedNote != null && HighlightedNote.Is(noteStringIndex, noteFretIndex))
						{
							g.FillRectangle(Brushes.Yellow, rect);
						}
						else
						{
							g.FillRectangle(SystemBrushes.Window, rect);
						}
						if (root)
						{
							g.DrawString(showString, rootNoteFont, SystemBrushes.Highlight, rect);
						}
						else
						{
							g.DrawString(showString, noteFont, SystemBrushes.WindowText, rect);
						}

						hAdvance += noteSpacing*(int)_fb.scale.Dir;
					}
				}
			}
		}

		/// <summary>
		/// Repaints so the tab follows the fretboard selection.
		/// </summary>
		private void fbc_SelectionMoved()
		{
			Invalidate();
		}
	}
}
