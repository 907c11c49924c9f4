/*
 * Draws a guitar fretboard and lets the user build a chord by clicking one cell per string; every
 * change goes into fingeredFrets and is announced through NewChord. Painting runs computeBounds
 * first, which stores cell size and board offsets in shared fields. The mouse handlers and the
 * tooltip callback reuse those fields to turn pixels back into a string and fret, so hit-testing
 * follows the last layout drawn. The row just above the top string acts as a whole-chord row: a
 * click there sets every string to the same fret. Lefty mirrors the board horizontally, and
 * DoPaint renders it into another surface.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using GuitarGuiLib;

namespace Quaveza
{
	/// <summary>
	/// Fretboard control for designing chords.
	/// </summary>
	public class DesignerFretboardControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// One entry per string, where index 0 is drawn on the bottom row; -1 means unplayed, 0
		/// open, and a positive value a fret. Its length must match numStrings, because painting
		/// and clicks index it by string.
		/// </summary>
		private int[] fingeredFrets = new int[] {-1,-1,-1,-1,-1, -1};
		/// <summary>
		/// The hover marker is drawn only while this is true; mouse moves set it, and chord
		/// changes, DoPaint and leaving the control clear it.
		/// </summary>
		private bool showHover = true;
		/// <summary>
		/// -1 means no hover; the value numStrings means the whole-chord row above the top string.
		/// </summary>
		private int hoverString = -1;
		private int hoverFret = -1;

		/// <summary>
		/// Must stay ascending, because the paint loop stops at the first entry that is not below
		/// numFrets.
		/// </summary>
		private static readonly int[] dotFrets = new int[] {3,5,7,9,12,15};
		private int numFrets = 15;
		private int numStrings = 6;
		/// <summary>
		/// These four layout values stay zero until the first paint calls computeBounds.
		/// </summary>
		private float fretWidth = 0;
		private float stringHeight = 0;
		private float leftOffset = 0;
		private float topOffset = 0;
		private Tuning tuning = Tuning.StandardTunings[0];

		Bitmap woodBm;
		const int romanNumeralSize = 10;

		/// <summary>
		/// Start far outside the board so the first mouse move is never skipped as unchanged.
		/// </summary>
		int lastX = -100, lastY = -100;


		public delegate void NewChordDel(int[] fingeredFrets);
		NewChordDel newChord;
		/// <summary>
		/// Both accessors are synchronized on the instance, so handlers can be added or removed
		/// from several threads.
		/// </summary>
		public event NewChordDel NewChord
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				newChord += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				newChord -= value;
			}
		}


		ToolTipHelper toolTipHelper;
		public DesignerFretboardControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Opaque with AllPaintingInWmPaint skips the background erase, since every paint
			// clears the surface itself; double buffering stops flicker.
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

			// Loaded as an embedded resource next to this type; Dispose releases it.
			woodBm = new Bitmap(this.GetType(), "wood.jpg");

			toolTipHelper = new ToolTipHelper();
			// toolTipHelper will call back and ask what tip we want to show 
			// at a particular location within this control. 
			toolTipHelper.Attach(this, 500,  new ToolTipHelper.PopupDelegate(OnToolTipPopup));
		}

		bool lefty = false;

		public bool Lefty
		{
			get
			{
				return lefty;
			}
			set
			{
				// The change is applied on the UI thread; from another thread it is queued, so the
				// getter can still return the old value right after the set.
				MethodInvoker del = delegate 
					{
						lefty = value;
						this.Invalidate();
					};
				if (lefty != value)
				{
					if (this.InvokeRequired)
						this.BeginInvoke(del);
					else
						del();
				}
			}
		}

		public int[] FingeredFrets
		{
			get
			{
				// Returns a copy, so callers can change the chord only through the setter.
				return (int[])fingeredFrets.Clone();
			}
			set
			{
				fingeredFrets = (int[])value.Clone();
				if (newChord != null)
				{
					// Handlers receive the internal array itself.
					newChord(fingeredFrets);
				}

				showHover = false;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Calculates the fret and string spacing and offsets.
		/// </summary>
		private void computeBounds()
		{
			computeBounds(this.ClientRectangle);
		}
		/// <summary>
		/// Works on a copy of the rectangle, so shrinking its height is local. For 821x256, the
		/// height becomes 246, fretWidth is 821/17=48.29 and stringHeight is 246/7=35.14. Both
		/// become 35.14 (square cells). leftOffset is 410-35.14*14.5/2=155.2, and topOffset is
		/// 123-87.86+10=45.14.
		/// </summary>
		private void computeBounds(Rectangle bounds)
		{
			bounds.Height -= romanNumeralSize;
			fretWidth = (bounds.Width) / ((float)numFrets + 2);
			stringHeight = (bounds.Height) / ((float)numStrings + 1);

			if (fretWidth < 1)
			{
				fretWidth = 1;
			}
			if (stringHeight < 1)
			{
				stringHeight = 1;
			}

			fretWidth = Math.Min(fretWidth, stringHeight);
			stringHeight = fretWidth;
			leftOffset = bounds.Width / 2 - (fretWidth * ((float)numFrets - .5f)) / 2;
			// Keeps at least two cells on the left for the open-string column and the string
			// labels.
			if (leftOffset < fretWidth*2)
			{
				leftOffset = fretWidth * 2f;
			}
			// The board is pushed down by the height of the fret numerals drawn above it.
			topOffset = bounds.Height / 2 - (stringHeight * (numStrings - 1)) / 2 + romanNumeralSize;
		}

		/// <summary>
		/// Only the size of bounds feeds the layout; the translation moves it into place and the
		/// clip confines the Clear in DoPaintNoTransform. Hover state is dropped so the copy shows
		/// no hover marker.
		/// </summary>
		internal void DoPaint(PaintEventArgs e, Rectangle bounds, bool paintBackground)
		{
			Graphics g = e.Graphics;
			RectangleF oldClip = g.ClipBounds;

			g.SetClip(bounds);
			Matrix oldMatrix = g.Transform;
			Matrix newMatrix = new Matrix();
			newMatrix.Translate(bounds.Left, bounds.Top, MatrixOrder.Append);
			
			g.Transform = newMatrix;

			showHover = false;
			hoverString = -1;
			this.DoPaintNoTransform(e, bounds, paintBackground);

			g.Transform = oldMatrix;
			g.SetClip(oldClip);
			oldMatrix.Dispose();
			newMatrix.Dispose();
			// The sizes are set back to this control's own, so clicks and hover map to its cells
			// again.
			computeBounds();
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			DoPaintNoTransform(e, this.ClientRectangle, true);
		}
		/// <summary>
		/// Layers are drawn in order, each over the previous: wood, inlay dots with numerals, fret
		/// lines, string lines, labels with fingered notes, hover marker, then the left-handed
		/// caption.
		/// </summary>
		private void DoPaintNoTransform(PaintEventArgs e, Rectangle bounds, bool paintBackground)
		{
			if (fingeredFrets == null)
			{
				e.Graphics.Clear(lefty ? Color.Wheat : SystemColors.Window);
				return;
			}
				
			Graphics g = e.Graphics;
			computeBounds(bounds);
			g.Clear(lefty && paintBackground ? Color.Wheat : SystemColors.Window);
			if (paintBackground)
			{
				using (Brush b = new TextureBrush(woodBm))
				{
					// The wood spans from the first to the last fret line and 2 pixels beyond the
					// outer strings.
					g.FillRectangle(b, leftOffset, topOffset - 2, (numFrets-1)*fretWidth + 1, (numStrings-1)*stringHeight + 4);
				}
			}
			
			using (Font f = new Font(FontFamily.GenericSerif, romanNumeralSize, GraphicsUnit.Pixel))
			{

				float dotSize = stringHeight/2;
				foreach (int fretIndex in dotFrets)
				{
					if (fretIndex >= numFrets)
					{
						break;
					}

					// Mirrors the inlay column. With 15 frets, fret 3 is centred at 2.5 cells
					// right-handed. Lefty gives 11-0.5+1=11.5, which is 14-2.5.
					int realDotFret = lefty ? numFrets-1 - fretIndex : fretIndex;
					float x = (realDotFret - 0.5f) * fretWidth - (dotSize/2) + (leftOffset);
					if (lefty)
					{
						x += fretWidth;
					}
                    if (fretIndex == 12)
                    {
                        // Integer division places the two dots at rows 1.5 and 3.5 for six
                        // strings.
                        g.FillEllipse(Brushes.DarkSlateGray, x, (numStrings/3 - 0.5f ) * stringHeight - (dotSize/2) + (topOffset), dotSize, dotSize);
                        g.FillEllipse(Brushes.DarkSlateGray, x, (numStrings*2/3 - 0.5f ) * stringHeight - (dotSize/2) + (topOffset), dotSize, dotSize);
                    }
                    else
                    {
                        g.FillEllipse(Brushes.DarkSlateGray, x, (((float)numStrings-1)/2) * stringHeight - (dotSize/2) + (topOffset), dotSize, dotSize);
                    }

					
					string s = Util.IntToRomanNumeral(fretIndex);
					SizeF sz = g.MeasureString(s, f);
					// Each numeral is centred on the fret line at the far side of its dotted cell
					// from the open column, half a cell above the top string.
					g.DrawString(s, f, SystemBrushes.GrayText, realDotFret*fretWidth - sz.Width/2 + leftOffset, topOffset - sz.Height - stringHeight/2);
				}
			}

			for (int i = 0; i < numFrets; i++)
			{
				float x = i * fretWidth + leftOffset; 
				g.DrawLine(SystemPens.ControlText, x, topOffset, x, stringHeight * (numStrings-1) + topOffset);
			}

			using (Pen p = new Pen(Color.FromArgb(0x33, 0x33, 0x11), 1))
			{
				for (int i = 0; i < numStrings; i++)
				{
					float y = i * stringHeight + topOffset; 
					g.DrawLine(p, leftOffset, y, fretWidth * (numFrets - 1) + leftOffset, y);
				}
			}

			using (Font noteFont = new Font(FontFamily.GenericSansSerif, fretWidth/2, GraphicsUnit.Pixel))
			using (Font numFont = new Font(FontFamily.GenericMonospace, fretWidth/2, GraphicsUnit.Pixel))
			{
				for (int i = 0; i < numStrings; i++)
				{
					string s = tuning.GetStringLabel(i);

					SizeF sz = g.MeasureString(s, numFont);
					// Labels use the reversed row, so string 0 sits on the bottom line, although
					// the string lines themselves are drawn top-down.
					int y = (int)(this.topOffset + ((numStrings-1) - i) * stringHeight - sz.Height/2);
					int x;
					if (lefty)
					{
						x = (int)(this.leftOffset + fretWidth * numFrets);
					}
					else
					{
						x = (int)(this.leftOffset - fretWidth - sz.Width);
					}
					g.DrawString(s, numFont, SystemBrushes.ControlText, x, y);

					int fret = fingeredFrets[i];

					if (fret != -1)
					{
						int fretX = lefty ? numFrets - fret : fret;
						int fretY = numStrings - 1 - i;
						RectangleF rect = new RectangleF((fretX - 1) * fretWidth + leftOffset + 2,
							fretY * stringHeight + topOffset - stringHeight / 2 + 2, 
							fretWidth  - 2,
							stringHeight - 2);
						string text = tuning.GetNoteName(i, fret);
						SizeF sz2 = g.MeasureString(text, noteFont, (int)fretWidth);

						// Open strings get an outlined ring with dark text, and fretted notes a
						// filled dot with light text.
						NoteColors nc = NoteColors.Create(i, fret);

						if (nc.DotBrush != null)
						{
							g.FillEllipse(nc.DotBrush, rect);
						}
						if (nc.DotPen != null)
						{
							g.DrawEllipse(nc.DotPen, rect);
						}
						if (nc.TextBrush != null)
						{
							g.DrawString(text, noteFont, nc.TextBrush,
								rect.Left + rect.Width /2 - sz2.Width/2, rect.Top + rect.Height/2 - sz2.Height/2);
						}
					}
					else
					{
						// An unplayed string shows an X in its open column.
						using (Font noteFont2 = new Font(FontFamily.GenericSansSerif, fretWidth/2, GraphicsUnit.Pixel))
						{
							int fretX = lefty ? numFrets : 0;

							SizeF sz2 = g.MeasureString("X", noteFont2, (int)fretWidth);
							RectangleF rect = getFretRectangleF(i, fretX);
							g.DrawString("X", noteFont2, SystemBrushes.WindowText,
								rect.Left + rect.Width /2 - sz2.Width/2, rect.Top + rect.Height/2 - sz2.Height/2);
						}
					}
				}

				if (hoverString >= 0 && showHover)
				{
					int fretX = lefty ? numFrets - hoverFret : hoverFret;

					RectangleF rect = getFretRectangleF(hoverString, fretX);

					// getFretRectangleF gives this row fretY -1, one cell above the top string
					// where the numerals are, so the cell is blanked before the text.
					if (hoverString == numStrings)
					{
						//barre
						string barreText = hoverFret == 0 ? "Open" : "Barre";

						SizeF textSize = g.MeasureString(barreText, SystemFonts.SmallCaptionFont);
						g.FillRectangle(lefty && paintBackground ? Brushes.Wheat : SystemBrushes.Window, rect);

						g.DrawString(barreText,
							SystemFonts.SmallCaptionFont, SystemBrushes.WindowText,
							rect.Left + rect.Width/2 - textSize.Width/2,
							rect.Top + rect.Height/2 - textSize.Height/2);

						// The arrow starts just under the label and ends on the top string line at
						// topOffset.
						int barreY = (int)((rect.Top + (rect.Height/2)) + textSize.Height / 2);
						Point[] arrow = getVerticalArrow((int)(rect.Left + rect.Width/2), barreY,
							(int)topOffset - barreY, (int)this.fretWidth/3);

						g.DrawPolygon(SystemPens.Highlight, arrow);
						g.FillPolygon(SystemBrushes.Highlight, arrow);
					}
					else
					{
						// Hovering the current fret shows a red cross, because clicking it will
						// clear the string.
						if (fingeredFrets[hoverString] == hoverFret)
						{
							using (Pen red3 = new Pen(Color.Red, 3))
							{
								g.DrawLine(red3,
									rect.Left, rect.Top, rect.Right, rect.Bottom);
								g.DrawLine(red3,
									rect.Right, rect.Top, rect.Left, rect.Bottom);
							}
						}
						else
						{
							g.DrawEllipse(SystemPens.GrayText, rect);
							string text = tuning.GetNoteName(hoverString, hoverFret);
							SizeF textSize = g.MeasureString(text, noteFont, (int)fretWidth);
							g.DrawString(text, noteFont, SystemBrushes.WindowText,
								rect.Left + rect.Width/2 - textSize.Width/2,
								rect.Top + rect.Height/2 - textSize.Height/2);
						}
					}
				}
			}
			if (lefty)
			{
				using (Font f2 = new Font(FontFamily.GenericSansSerif, 11, GraphicsUnit.Point))
				{
					g.DrawString("Left handed", f2, SystemBrushes.WindowText, 0, 0);
				}
			}
		}

		/// <summary>
		/// Makes a shaft with the head's tip at top+height. For height 16 and width 10 the points
		/// are (x,top), (x,top+12), (x+5,top+10), (x,top+16), (x-5,top+10), then back to the shaft
		/// end.
		/// </summary>
		private Point[] getVerticalArrow(int x, int top, int height, int width)
		{
			Point[] ret = new Point[6];
			ret[0] = new Point(x, top);
			ret[1] = new Point(x, top+(height*3)/4);
			ret[2] = new Point(x + width/2, top+(height*5)/8);
			ret[3] = new Point(x, top+height);
			ret[4] = new Point(x - width/2, top+(height*5)/8);
			ret[5] = ret[1];

			return ret;
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			if (hoverString >= 0 && showHover)
			{
				showHover = false;
				this.Invalidate();
			}
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			// The ceiling gives the fret whose right-hand line is at or past the point: with a
			// 35-pixel cell, xx=80 is fret 3, and any point in the open column gives 0. Rows are
			// centred on string lines: yy=40 gives ceil(0.64)=1, which is string 4 of six. yy=-30
			// gives -1, which is string 6, the whole-chord row.
			int xx = e.X - (int)leftOffset;
			int yy = e.Y - (int)topOffset;

			int fretIndex = (int)Math.Ceiling(xx / fretWidth);
			if (lefty)
			{
				fretIndex = numFrets - fretIndex;
			}
			int stringIndex = (numStrings - 1) - ((int)(Math.Ceiling(yy / stringHeight - .5)));

			// A negative fret passes here, so on the whole-chord row it marks every string
			// unplayed.
			if (stringIndex < 0 || stringIndex > numStrings || fretIndex >= numFrets)
			{
				return;
			}

			if (stringIndex == numStrings)
			{
				// NewChord fires once per string, each time with the partly updated array.
				for (int i = 0; i < numStrings; i++)
				{
					this.markFretPlayed(i, fretIndex);
				}
				return;
			}

			// Clicking the current fret, or left of the open column, clears the string.
			if (fretIndex < 0 || fingeredFrets[stringIndex] == fretIndex)
			{
				this.markFretPlayed(stringIndex, -1);
			}
			else
			{
				this.markFretPlayed(stringIndex, fretIndex);
			}
		}

		private void markFretPlayed(int stringIndex, int fretIndex)
		{
			fingeredFrets[stringIndex] = fretIndex;
			if (newChord != null)
			{
				newChord(fingeredFrets);
			}
			// The hover marker stays hidden until the mouse moves to another cell.
			showHover = false;
			Invalidate();
		}

		class NoteColors
		{
			public Brush TextBrush;
			public Pen DotPen;
			public Brush DotBrush;

			public static NoteColors Create(int stringIndex, int fretIndex)
			{
				NoteColors ret = new NoteColors();
				if (fretIndex == 0)
				{
					ret.TextBrush = SystemBrushes.WindowText;
					ret.DotPen = SystemPens.WindowText;
				}
				else
				{
					ret.DotBrush = SystemBrushes.WindowText;
					ret.TextBrush = SystemBrushes.Window;
				}
				return ret;
			}
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			int xx = e.X - (int)leftOffset;
			int yy = e.Y - (int)topOffset;

			// Only changes of cell repaint; positions outside the board collapse to -1,-1.
			if (xx == lastX && yy == lastY)
			{
				return;
			}
			lastX = xx;
			lastY = yy;

			int fretIndex = (int)Math.Ceiling(xx / fretWidth);
			if (lefty)
			{
				fretIndex = numFrets - fretIndex;
			}
			int stringIndex = (numStrings - 1) - ((int)(Math.Ceiling(yy / stringHeight - .5)));

			if (fretIndex < 0 || stringIndex < 0 || stringIndex > numStrings || fretIndex >= numFrets)
			{
				fretIndex = -1;
				stringIndex = -1;
			}

			if (hoverString != stringIndex || hoverFret != fretIndex)
			{
				hoverString = stringIndex;
				hoverFret = fretIndex;
				showHover = true;
				Invalidate();
			}
			base.OnMouseMove (e);
		}

		protected override void OnResize(System.EventArgs e)
		{
			// Layout is recomputed during paint, so invalidating is enough.
			Invalidate();
			base.OnResize (e);
		}

		private Rectangle getFretRectangle(int stringIndex, int fretIndex)
		{
			int fretY = numStrings - 1 - stringIndex;
			return new Rectangle((int)((fretIndex - 1) * fretWidth + leftOffset + 2),
				(int)(fretY * stringHeight + topOffset - stringHeight / 2 + 2), 
				(int)fretWidth  - 2,
				(int)stringHeight - 2);
		}
		/// <summary>
		/// The cell for a string and fret column: the column spans fretIndex-1 to fretIndex, and
		/// the row is centred on the string line, inset 2 pixels. stringIndex numStrings gives the
		/// row above the top string.
		/// </summary>
		private RectangleF getFretRectangleF(int stringIndex, int fretIndex)
		{
			int fretY = numStrings - 1 - stringIndex;
			return new RectangleF((fretIndex - 1) * fretWidth + leftOffset + 2,
				fretY * stringHeight + topOffset - stringHeight / 2 + 2, 
				fretWidth  - 2,
				stringHeight - 2);
		}
		
		/// <summary>
		/// Raises NewChord numStrings times and leaves the hover state as it was.
		/// </summary>
		public void MarkAll(int fretIndex)
		{
			for (int i = 0; i < numStrings; i++)
			{
				this.fingeredFrets[i] = fretIndex;
				Invalidate();
				if (newChord != null)
				{
					newChord(this.fingeredFrets);
				}
			}
		}

		public Tuning Tuning
		{
			get
			{
				return tuning;
			}
			set
			{
				tuning = value;

				// Frets of strings that still exist are kept, added strings start at -1 and
				// removed ones are dropped. NewChord fires even when the string count stays the
				// same.
				int newStringCount = tuning.NoteNums.Length;
				if (newStringCount != numStrings)
				{
					int[] newFrets = new int[newStringCount];
					for (int i = 0; i < newStringCount; i++)
					{
						newFrets[i] = (i < numStrings) ? fingeredFrets[i] : -1;
					}
					fingeredFrets = newFrets;
					numStrings = newStringCount;
					this.hoverFret = -1;
					this.hoverString = -1;
				}
				Invalidate();
				if (newChord != null)
				{
					newChord(this.fingeredFrets);
				}
			}
		}

		#region Tooltips
		/// <summary>
		/// Uses the same mapping and outcomes as a click, so each tip describes what a click there
		/// would do; null means no tip.
		/// </summary>
		private string OnToolTipPopup(ToolTipHelper tip, Point clientLocation)
		{
			int xx = clientLocation.X - (int)leftOffset;
			int yy = clientLocation.Y - (int)topOffset;

			int fretIndex = (int)Math.Ceiling(xx / fretWidth);
			if (lefty)
			{
				fretIndex = numFrets - fretIndex;
			}
			int stringIndex = (numStrings - 1) - ((int)(Math.Ceiling(yy / stringHeight - .5)));

			// String index 0 (bottom row) is called string 6 on six strings, and the top row
			// string 1.
			int actualStringIndex = numStrings - stringIndex;

			if (stringIndex < 0 || stringIndex > numStrings || fretIndex >= numFrets)
			{
				return null;
			}

			string ret;
			if (stringIndex == numStrings)
			{
				if (fretIndex < 0)
				{
					ret = "All strings unplayed";
				}
				else if (fretIndex == 0)
				{
					ret = "All strings open";
				}
				else
				{
					ret = string.Format("Barre fret {0}", fretIndex);
				}
			}
			else if (fretIndex < 0 || fingeredFrets[stringIndex] == fretIndex)
			{
				ret = string.Format("Click to mark string {0} unplayed", actualStringIndex);
			}
			else
			{
				if (fretIndex == 0)
				{
					ret = string.Format("String {0}, Open: {1}", actualStringIndex, tuning.GetNoteName(stringIndex, fretIndex));
				}
				else
				{
					ret = string.Format("String {0}, Fret {1}: {2}", 
						actualStringIndex, fretIndex, tuning.GetNoteName(stringIndex, fretIndex));
				}
			}
			
			return ret;
		}
		#endregion

		internal int ComputeHeight(int width)
		{
			// For width 821 this gives 821/18=45, 45*7=315 and 325 in all.
			int fretWidth = width / (numFrets + 3);
			int fretboardHeight = fretWidth * (numStrings + 1);
			return fretboardHeight + romanNumeralSize;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				// The wood bitmap is owned by this control and released with it.
				woodBm.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// DesignerFretboardControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "DesignerFretboardControl";
			this.Size = new System.Drawing.Size(821, 256);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
