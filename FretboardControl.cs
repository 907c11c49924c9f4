/*
 * Draws a fretboard with a scale's notes on it and lets the user drag a four-fret box along the
 * neck; the notes inside the box are worked into a playable run. computeBounds turns the control's
 * bounds, or print bounds, into square cells and offsets, which painting, hit-testing and DoSelect
 * all use. DoSelect converts the box position into a fret range, fills _onNotes with the run,
 * computes NoteSpan and raises SelectionMoved. Until Scalerated supplies a FretBoard, painting
 * shows default strings and frets with a prompt. NoteColors picks the drawing tools for each note
 * from its root, run and hover state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Quaveza
{
	public class FretboardControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Width of the selection box in frets; DoSelect takes frets from fretLeft up to, but not
		/// including, fretLeft + 4.
		/// </summary>
		private const int nSelectedFrets = 4;
		/// <summary>
		/// Pixel size of the fret-numeral font; computeBounds reserves this much height above the
		/// neck for the numerals.
		/// </summary>
		private const int romanNumeralSize = 10;
		/// <summary>
		/// Painting stops at the first entry that is not below the fret count, so this list must
		/// stay ascending.
		/// </summary>
		private static readonly int[] dotFrets = {3,5,7,9,12,15};

		private const int defaultNumStrings = 6;
		private const int defaultNumFrets = 22;

		/// <summary>
		/// Null until Scalerated. The select box is only created once this is set, so code that
		/// runs only after the box is placed reads it directly.
		/// </summary>
		private FretBoard _fb = null;
		
		private Scale _scale;

		// geometry
		private float _fretWidth;
		/// <summary>
		/// Always equal to _fretWidth after computeBounds, so cells are square.
		/// </summary>
		private float _stringHeight;
		/// <summary>
		/// X of the first fret line; open-string notes are drawn one cell to its left.
		/// </summary>
		private float _leftOffset;
		/// <summary>
		/// Y of the first string line drawn, which shows the highest string index.
		/// </summary>
		private float _topOffset;

		/// <summary>
		/// (-1,-1,-1,-1) means the box is not yet placed; the first paint with a board replaces it,
		/// and Left == -1 is the test for that.
		/// </summary>
		private RectangleF _selectBox = new RectangleF(-1,-1,-1,-1);
		
		/// <summary>
		/// Span of the current run in scale letters; stays -1 until DoSelect first builds a run.
		/// </summary>
		private int _noteSpan = -1;

		/// <summary>
		/// Note numbers that get a yellow halo.
		/// </summary>
		private List<int> _hoveredNoteNums = new List<int>();

		// graphics objects
		private Bitmap _woodBm;

		private System.ComponentModel.Container components = null;

		// interaction state
		private bool _dragging = false;
		/// <summary>
		/// Mouse x at the press that started a drag; with _dragStartSelectX, the box moves by how
		/// far the pointer has moved since that press.
		/// </summary>
		private int _dragStartX = -1;
		private int _dragStartSelectX = -1;
		/// <summary>
		/// Fret range and direction that _onNotes was last built for; int.MinValue forces the next
		/// DoSelect to rebuild, as Scalerated does.
		/// </summary>
		private int _lastFretLeft = int.MinValue;
		private int _lastStep = int.MinValue;
		private bool _lefty = false;
		/// <summary>
		/// On change, mirrors the box about the neck so the same frets stay selected, e.g. with 22
		/// frets, width 20 and offset 60 the new X is 20*17 - X + 120, so X 40 becomes 420. The
		/// mirror runs later through BeginInvoke, which needs the control's window handle to exist.
		/// </summary>
		public bool Lefty
		{
			get { return _lefty; }
			set
			{
				if (_lefty != value)
				{
					_lefty = value;
					// Width is -1 only before the box is first placed; the first paint then places
					// it for the current side.
					if (_selectBox.Width != -1)
					{
						BeginInvoke(new MethodInvoker(delegate()
						{
							_selectBox.X = (_fretWidth * (_fb.NumFrets - nSelectedFrets - 1)) - _selectBox.X + (_leftOffset*2);
						}));
					}
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Run inside the box, in the order DoSelect added the notes; TabControl lays out tab
		/// numbers in this order.
		/// </summary>
		private List<FretLocation> _onNotes = new List<FretLocation>();

		private FretLocation _highlightedNote;
		/// <summary>
		/// A single note pointed at from elsewhere; while set, it replaces HoveredNoteNums in
		/// deciding which notes get a halo.
		/// </summary>
		public FretLocation HighlightedNote
		{
			get
			{
				return _highlightedNote;
			}
			set
			{
				if(_highlightedNote != value)
				{
					_highlightedNote = value;
					Invalidate();
				}
			}
		}

		public FretboardControl()
		{
			InitializeComponent();
			SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			// Loads wood.jpg as a manifest resource scoped to this type's namespace; Dispose frees
			// it.
			_woodBm = new Bitmap(GetType(), "wood.jpg");
		}

		public int NoteSpan { get { return _noteSpan; } }

		/// <summary>
		/// Setting this does not reselect or repaint; Scalerated does both.
		/// </summary>
		public FretBoard Fb { get { return _fb; } set { _fb = value; } }

		public List<int> HoveredNoteNums
		{
			get { return _hoveredNoteNums; }
			set
			{
				// Compares references only, so passing the same list again after editing it is
				// ignored; otherwise the list is copied.
				if (_hoveredNoteNums != value)
				{
					_hoveredNoteNums = new List<int>(value);
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Installs a board and its scale, resets _lastFretLeft so DoSelect rebuilds the run and
		/// raises SelectionMoved, then recomputes geometry and repaints.
		/// </summary>
		public void Scalerated(FretBoard fb)
		{
			_fb = fb;
			_scale = fb.scale;
			_lastFretLeft = int.MinValue;
			DoSelect();
			OnResize(null);
			Invalidate();
		}

		/// <summary>
		/// Returns a copy, so callers cannot change the run.
		/// </summary>
		public FretLocation[] OnNotes{get{return _onNotes.ToArray();}}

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
				_woodBm.Dispose();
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
			this.Name = "FretboardControl";
			this.Size = new System.Drawing.Size(752, 216);
		}
		#endregion

		/// <summary>
		/// Square cells: fret width is width/(frets+2), string height is (height-10)/(strings+1),
		/// and the smaller wins. E.g. 752x216 with 22 frets and 6 strings gives 31.3 and 29.4, so
		/// both are 29.4 and the left offset is 376 - 29.4*21.5/2, about 59.6.
		/// </summary>
		private void computeBounds(Rectangle bounds)
		{
			int nFrets = defaultNumFrets;
			int nStrings = defaultNumStrings;

			if(_fb != null)
			{
				nFrets = _fb.NumFrets;
				nStrings = _fb.NumStrings;
			}

			// Box position in fret units, taken with the old sizes before they are replaced; the X
			// assignment at the end applies the inverse with the new sizes.
			float oldFretLeft = (_selectBox.Left - (_leftOffset - _fretWidth))/_fretWidth;

			bounds.Height -= romanNumeralSize;  // keep at least half the roman numeral visible

			_fretWidth = (float) bounds.Width/(nFrets+2);
			_stringHeight = (float) bounds.Height/(nStrings+1);
			if(_fretWidth < 1)
				_fretWidth = 1;
			if(_stringHeight < 1)
				_stringHeight = 1;

			// Forces square cells; note ellipses are drawn in these cells.
			_fretWidth = Math.Min(_fretWidth, _stringHeight);
			_stringHeight = _fretWidth;

			// Centres the neck horizontally, but keeps it at least two fret widths from the left
			// edge, which leaves room for the open-string column and labels.
			_leftOffset = (float) bounds.Width/2 - _fretWidth * (nFrets-0.5f)/2;
			if(_leftOffset < _fretWidth*2)
				_leftOffset = _fretWidth*2;

			// Centres the strings vertically, then moves them down by the numeral size to make
			// room for the fret numerals above.
			_topOffset = (float) bounds.Height/2 - _stringHeight*(nStrings-1)/2 + romanNumeralSize;

			if( _selectBox.Left != -1 )
			{
				// in case the number of strings changed
				_selectBox.Width = _fretWidth * nSelectedFrets;
				_selectBox.Height = _stringHeight * _fb.NumStrings;

				_selectBox.Y = _topOffset - _stringHeight/2;
				_selectBox.X = oldFretLeft * _fretWidth + (_leftOffset - _fretWidth);
			}
		}

		/// <summary>
		/// List.Contains uses Equals, so this matches only if FretLocation compares by string and
		/// fret rather than by reference.
		/// </summary>
		private bool isOn(int stringIndex, int fretIndex)
		{
			return _onNotes.Contains(new FretLocation(stringIndex, fretIndex));
		}

		/// <summary>
		/// Blends toward white: each channel becomes c*ratio + 255*(1-ratio), and the result is
		/// opaque. E.g. black at 0.6 gives 102 per channel; ratio 0 gives white.
		/// </summary>
		public static Color GetWashedOutColor(Color c, double ratio)
		{
			if(ratio == 0)
				return Color.FromArgb(255,255,255);
			int clearance = (int)(255*(1-ratio));
			return Color.FromArgb((int)(c.R*ratio + clearance),
				(int)(c.G*ratio + clearance),
				(int)(c.B*ratio + clearance));
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			DoPaintNoTransform(e, this.ClientRectangle, true);
		}

		/// <summary>
		/// Paints into a foreign Graphics at bounds, e.g. a page: clips to bounds, moves the origin
		/// to its corner, paints, then restores the clip and transform.
		/// </summary>
		internal void DoPaint(PaintEventArgs e, Rectangle bounds, bool paintBackground)
		{
			Graphics g = e.Graphics;
			RectangleF r = g.ClipBounds;
			g.SetClip(bounds);
			Matrix oldt = g.Transform;
			Matrix t = new Matrix();
			t.Translate(bounds.Left, bounds.Top, MatrixOrder.Append);
			g.Transform = t;
			// These fields are cleared rather than saved, so the on-screen control loses its halos
			// too.
			_hoveredNoteNums.Clear();
			_highlightedNote = null;
			DoPaintNoTransform(e, bounds, paintBackground);
			g.Transform = oldt;
			g.SetClip(r);
			oldt.Dispose();
			t.Dispose();
			// The sizes are set back to this control's own, so clicks map to its cells again.
			computeBounds(ClientRectangle);
		}

		/// <summary>
		/// Draws in layers: background, inlay dots and numerals, fret and string lines, then either
		/// a prompt when there is no board, or string labels, notes and the select box. Geometry is
		/// recomputed for bounds first.
		/// </summary>
		private void DoPaintNoTransform(PaintEventArgs e, Rectangle bounds, bool paintBackground)
		{
			int nStrings = _fb != null? _fb.NumStrings : defaultNumStrings;
			int nFrets = _fb != null? _fb.NumFrets : defaultNumFrets;
			Graphics g = e.Graphics;
			computeBounds(bounds);
			// On the first paint with a board, places the box at the left end, or at the right end
			// when lefty, then selects.
			if( _selectBox.Left == -1 && _fb != null)  // type of hack to get this to execute only once
			{
				float x = _lefty? _leftOffset + (_fretWidth * (_fb.NumFrets - nSelectedFrets))
					: _leftOffset - _fretWidth;

				_selectBox = new RectangleF(x,
					_topOffset - _stringHeight/2,
					_fretWidth * nSelectedFrets,
					_stringHeight * nStrings);
				DoSelect();
			}
			// The wheat colour marks lefty mode, but only when the background is painted.
			g.Clear(_lefty && paintBackground? Color.Wheat : SystemColors.Window);
			
			// paint wood background
			if (paintBackground)
			{
				using (Brush woodBrush = new TextureBrush(_woodBm))
				{
					// Wood covers only the area between the first and last fret lines and the
					// outer strings.
					g.FillRectangle(woodBrush, _leftOffset, _topOffset, (nFrets - 1) * _fretWidth, (nStrings - 1) * _stringHeight);
				}
			}

			// paint dots
			using(Font romanFont = new Font(FontFamily.GenericSerif, romanNumeralSize, GraphicsUnit.Pixel))
			{
				float dotDiameter = _stringHeight / 2;
				float neckHeight = (nStrings - 1) * _stringHeight;
				for(int i = 0; i < dotFrets.Length; ++i)
				{
					int dotFret = dotFrets[i];
					if(dotFret >= nFrets)
						break;

					// In lefty mode frets run right to left, so fret f is drawn at position
					// nFrets-1-f.
					int realDotFret = _lefty? nFrets - 1 - dotFret : dotFret;
					// Centres the dot half a cell left of fret line realDotFret; lefty adds a
					// width because mirrored frets sit on the other side of their line. E.g. fret
					// 3, width 30, offset 60: 75 - 7.5 + 60 = 127.5.
					float dotLeft = (realDotFret  - 0.5f) * _fretWidth - (dotDiameter / 2) + _leftOffset;
					if (_lefty){ dotLeft += _fretWidth; }

					// Fret 12 gets two dots, at about a third and two thirds of the neck height.
					if (dotFret == 12)
					{
						float topY = neckHeight/3 - (2 * dotDiameter / 3);
						g.FillEllipse(Brushes.DarkSlateGray,
							dotLeft, topY + _topOffset, dotDiameter, dotDiameter);
						g.FillEllipse(Brushes.DarkSlateGray,
							dotLeft, (neckHeight * 2 / 3) - (dotDiameter / 3) + _topOffset, dotDiameter, dotDiameter);
					}
					else
					{
						g.FillEllipse(Brushes.DarkSlateGray,
							dotLeft, (neckHeight / 2) - (dotDiameter / 2) + _topOffset, dotDiameter, dotDiameter);
					}

					string label = Util.IntToRomanNumeral(dotFret);
					SizeF labelSize = g.MeasureString(label, romanFont);
					// The numeral is centred on the fret line itself, above the top string.
					g.DrawString(label, romanFont, SystemBrushes.WindowText,
						realDotFret * _fretWidth - labelSize.Width / 2 + _leftOffset,
						_topOffset - labelSize.Height - (_stringHeight / 2));
				}
			}

			//paint fret lines
			for(int i=0;i<nFrets;i++)
			{
				float x = i*_fretWidth + _leftOffset;
				g.DrawLine(SystemPens.ControlText,x, _topOffset, x, _stringHeight*(nStrings-1) + _topOffset);
			}

			//paint string lines
			Pen p = new Pen(Color.Black,2);
			for(int i=0;i<nStrings;i++)
			{
				float y = i*_stringHeight + _topOffset;
				g.DrawLine(p, _leftOffset, y, _fretWidth*(nFrets-1) + _leftOffset, y);
			}
			p.Dispose();

			// Without a board, a prompt is drawn over the neck, and painting stops before labels,
			// notes and the select box.
			if (_fb == null)
			{
				Font font = new Font(FontFamily.GenericSansSerif, 18);
				try
				{
					const string noScale = "Choose a scale above and click the Scalerate button.";
					// The control width is the wrap limit, so the prompt may take several lines.
					SizeF size = g.MeasureString(noScale, font, bounds.Size.Width);
					PointF start = new PointF(
						_leftOffset + _fretWidth * (nFrets - 1) / 2 - size.Width / 2,
						_topOffset + (_stringHeight * 1));
					RectangleF noScaleBounds = new RectangleF(start, size);
					// Half-transparent text colour darkens the neck behind the prompt.
					using (Brush diminish = new SolidBrush(Color.FromArgb(127, SystemColors.WindowText)))
					{
						g.FillRectangle(diminish, noScaleBounds);
					}
					g.DrawRectangle(SystemPens.Window, Rectangle.Round(noScaleBounds));
					StringFormat stringFormat = new StringFormat();
					stringFormat.Alignment = StringAlignment.Center;
					stringFormat.LineAlignment = StringAlignment.Center;
					g.DrawString(noScale, font, SystemBrushes.Window, noScaleBounds, stringFormat);
					stringFormat.Dispose();
				}
				finally
				{
					font.Dispose();
				}
				return;
			}

			// Both fonts are half a fret width in pixels, so text scales with the cells.
			using (Font noteNameFont = new Font(FontFamily.GenericSansSerif, _fretWidth / 2, GraphicsUnit.Pixel))
			{
				using (Font stringLabelFont = new Font(FontFamily.GenericMonospace, _fretWidth / 2, GraphicsUnit.Pixel))
				{
					//paint string labels and notes
					for (int stringToDisplay = 0; stringToDisplay < nStrings; stringToDisplay++)
					{
						string label = _fb.GetStringLabel(stringToDisplay);
						SizeF labelSize = g.MeasureString(label, stringLabelFont);
						// String 0 is drawn at the bottom.
						int ypos = (int)(_topOffset + (nStrings - 1 - stringToDisplay) * _stringHeight - labelSize.Height / 2);
						int xposlabel; //x position of String label
						if (_lefty)
						{
							// In lefty mode labels go past the last fret line, on the right.
							xposlabel = (int) (_leftOffset + _fretWidth * nFrets);
						}
						else
						{
							xposlabel = (int) (_leftOffset - _fretWidth - labelSize.Width);
						}
						g.DrawString(label, stringLabelFont, SystemBrushes.ControlText, xposlabel, ypos);

						for (int fretToDisplay = 0; fretToDisplay < nFrets; fretToDisplay++)
						{
							// get location of current note (string, fret) in pixel coordinates
							int fretX = _lefty ? nFrets - fretToDisplay : fretToDisplay;
							int fretY = nStrings-1-stringToDisplay;
							RectangleF noteRect = new RectangleF((fretX - 1) * _fretWidth + _leftOffset + 2,
								fretY * _stringHeight + _topOffset - _stringHeight / 2 + 2,
								_fretWidth - 2, _stringHeight - 2);

							// -1 means the fret is not in the scale, and nothing is drawn there.
							int noteIndex = _fb.GetNoteIndex(stringToDisplay, fretToDisplay);

							if (noteIndex != -1)
							{
								// Draw note on _fretboardControl
								string name = _fb.GetNoteName(stringToDisplay, fretToDisplay);

								SizeF size = g.MeasureString(name, noteNameFont, (int) _fretWidth);
								// NoteColors may create tools it owns; its Dispose frees only
								// those.
								NoteColors noteColors = NoteColors.Create(this, stringToDisplay, fretToDisplay);
								if (noteColors.HighlightBrush != null)
								{
									// The halo is drawn first and 2 px larger, so the dot covers
									// its centre.
									g.FillEllipse(noteColors.HighlightBrush, RectangleF.Inflate(noteRect, 2, 2));
								}
								if (noteColors.DotBrush != null)
								{
									g.FillEllipse(noteColors.DotBrush, noteRect);
								}
								if (noteColors.DotPen != null)
								{
									g.DrawEllipse(noteColors.DotPen, noteRect);
								}
								if (noteColors.TextBrush != null)
								{
									g.DrawString(name, noteNameFont, noteColors.TextBrush,
										noteRect.Left + noteRect.Width / 2 - size.Width / 2,
										noteRect.Top + noteRect.Height / 2 - size.Height / 2);
								}
								noteColors.Dispose();
							}
						}
					}

					using (Pen highlight = new Pen(Color.LightGreen, 3))
					{
						// The box is drawn last, over the notes.
						g.DrawRectangle(highlight, _selectBox.Left, _selectBox.Top, _selectBox.Width, _selectBox.Height);
					}
				}
			}
		}

		/// <summary>
		/// Chooses tools for one note from three facts: root (scale index 0), in the run, and
		/// hovered. Open strings get a ring and text, fretted notes a filled dot. Once anything is
		/// hovered, notes that are not hovered lose their dot and ring, and hovered notes gain a
		/// yellow halo. The painter skips null members.
		/// </summary>
		private class NoteColors : IDisposable
		{
			public Brush TextBrush;
			public Pen DotPen;
			public Brush DotBrush;
			public Brush HighlightBrush;

			/// <summary>
			/// Only tools created here go in this list; the shared Brushes, SystemBrushes and
			/// SystemPens are not disposed.
			/// </summary>
			private List<IDisposable> _toDispose = new List<IDisposable>();

			public static NoteColors Create(FretboardControl fretboardControl, int stringIndex, int fretIndex)
			{
				NoteColors ret = new NoteColors();
				bool root = fretboardControl._fb.GetNoteIndex(stringIndex, fretIndex) == 0;
				bool on = fretboardControl.isOn(stringIndex, fretIndex);
				// && binds tighter than ||, so a hovered note number counts only while no single
				// note is highlighted; otherwise only the exact highlighted location counts.
				bool highlighted = fretboardControl._hoveredNoteNums.Contains(fretboardControl._fb.GetNoteNum(stringIndex, fretIndex))
					&& fretboardControl._highlightedNote == null || (fretboardControl._highlightedNote != null && fretboardControl._highlightedNote.Is(stringIndex, fretIndex));
				bool somethingHighlighted = fretboardControl._hoveredNoteNums.Count != 0 || fretboardControl._highlightedNote != null;
				if (fretIndex == 0)
				{
					if (on)
					{
						if (root)
						{
							ret.TextBrush = Brushes.Green;
							Color c = SystemColors.Highlight;
							c = GetWashedOutColor(c, .6);
							ret.DotPen = new Pen(c);
							ret._toDispose.Add(ret.DotPen);
						}
						else
						{
							ret.TextBrush = Brushes.Green;
							Color c = SystemColors.WindowText;
							c = GetWashedOutColor(c, .6);
							ret.DotPen = new Pen(c);
							ret._toDispose.Add(ret.DotPen);
						}
					}
					else
					{
						if (root)
						{
							ret.TextBrush = SystemBrushes.Highlight;
							ret.DotPen = SystemPens.Highlight;
						}
						else
						{
							ret.TextBrush = SystemBrushes.WindowText;
							ret.DotPen = SystemPens.WindowText;
						}
					}
				}
				else
				{
					if (on)
					{
						if (root)
						{
							Color c = SystemColors.Highlight;
							c = GetWashedOutColor(c, .5);
							ret.DotBrush = new SolidBrush(c);
							ret._toDispose.Add(ret.DotBrush);
							ret.TextBrush = Brushes.LightGreen;
						}
						else
						{
							Color c = SystemColors.WindowText;
							c = GetWashedOutColor(c, .6);
							ret.DotBrush = new SolidBrush(c);
							ret._toDispose.Add(ret.DotBrush);
							ret.TextBrush = Brushes.LightGreen;
						}
					}
					else
					{
						if (root)
						{
							ret.DotBrush = SystemBrushes.Highlight;
							ret.TextBrush = SystemBrushes.HighlightText;
						}
						else
						{
							ret.DotBrush = SystemBrushes.WindowText;
							ret.TextBrush = SystemBrushes.Window;
						}
					}
				}

				if (highlighted)
				{
					ret.HighlightBrush = Brushes.Yellow;
					if (ret.DotBrush == null)
					{
						ret.DotBrush = SystemBrushes.Window;
					}
					if (ret.DotPen == null)
					{
						ret.DotPen = SystemPens.Highlight;
					}
				}
				else
				{
					if (somethingHighlighted)
					{
						// Tools already in _toDispose are still freed, because Dispose walks the
						// list, not these fields.
						ret.DotBrush = null;
						ret.DotPen = null;
					}
				}

				return ret;
			}

			public void Dispose()
			{
				foreach (IDisposable disposable in _toDispose)
				{
					disposable.Dispose();
				}
			}
		}
		
		protected override void OnDragOver(DragEventArgs drgevent)
		{
			base.OnDragOver (drgevent);
		}

		/// <summary>
		/// While dragging, the box follows the pointer, clamped to the neck, and DoSelect runs
		/// again; the run is only rebuilt when the fret range or direction changes. Over the box,
		/// the cursor shows the move shape.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (_dragging)
			{
				// Right-handed, the box may start one cell left of the first fret line to take in
				// the open strings.
				float left = _lefty ? _leftOffset : _leftOffset - _fretWidth;
				float right = left + (_fretWidth*_fb.NumFrets);
				_selectBox.X = _dragStartSelectX + e.X - _dragStartX;
				if (_selectBox.X < left)
					_selectBox.X = left;
				// Moves the box back so its right edge is on right; the box is nSelectedFrets
				// cells wide.
				if (_selectBox.Right > right)
					_selectBox.X = right - nSelectedFrets*_fretWidth;
				DoSelect();
			}
			if (_selectBox.Contains(e.X, e.Y))
			{
				// mouse is on the selected notes box, don't interpret it as a mouse move for notes
				Cursor = Cursors.SizeAll;
				return;
			}
			else
			{
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// A drag begins only with a press inside the box, and any other press ends one; the start
		/// X is truncated to whole pixels.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) {
			if (_selectBox.Contains(e.X, e.Y))
			{
				_dragging = true;
				_dragStartX = e.X;
				_dragStartSelectX = (int)_selectBox.X;
			}
			else
			{
				_dragging = false;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			_dragging = false;
		}

		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			// do nothing to block background paint
		}

		/// <summary>
		/// Walks frets from fretIndex by step and returns the first in the scale on that string, or
		/// -1 after leaving 0..NumFrets-1. E.g. start 5, step -1 checks 5, 4, ..., 0.
		/// </summary>
		private int findNote(int fretIndex, int stringIndex, int step)
		{
			for(int fret = fretIndex; fret >= 0 && fret < _fb.NumFrets; fret+=step)
			{
				if(_fb.GetNoteIndex(stringIndex,fret) != -1)
					return fret;
			}
			return -1;
		}

		public delegate void SelectionMovedDelegate();
		private SelectionMovedDelegate _selectionMoved;
		public event SelectionMovedDelegate SelectionMoved {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _selectionMoved += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _selectionMoved -= value; }
		}
		/// <summary>
		/// Turns the box position into a fret range and builds the run: strings go from index 0
		/// upward, and each in-scale note in the box is taken in scale order. Scale degrees a
		/// string would skip are looked for just outside the box, and step sets the direction of
		/// that search from which way the box leans.
		/// </summary>
		private void DoSelect()
		{
			if(_fb == null)
				return;
			// Rounds the box to the nearest fret; +1 because the box starts one cell left of its
			// fret's line. E.g. offset 60, width 30, X 30: round(-1) + 1 = fret 0.
			int fretLeft = (int) Math.Round((_selectBox.Left - _leftOffset)/_fretWidth)+1;
			if(_lefty)
				fretLeft = _fb.NumFrets+1-nSelectedFrets - fretLeft;
			if(fretLeft < 0)
				fretLeft = 0;
			if(fretLeft > _fb.NumFrets - nSelectedFrets) // allow no sharps or flats for selected notes on far right
				fretLeft = _fb.NumFrets - nSelectedFrets;
			int fretRight = fretLeft + nSelectedFrets;
			int step;
			// Step is +1 when there is room on the right and the box is at fret 0 or does not lie
			// left of its rounded fret. E.g. a raw 3.4 gives fret 4, and 4 <= 4.4 gives +1; a raw
			// 3.6 gives 5, and 5 > 4.6 gives -1.
			if(fretRight < _fb.NumFrets && (fretLeft == 0 || (fretLeft <= (_selectBox.Left - _leftOffset)/_fretWidth+1)))
				step = 1;
			else
				step = -1;
			if(fretRight >= _fb.NumFrets) fretRight = _fb.NumFrets;
			if(_lefty) step = -step;
			// When neither the range nor the direction changed, the rebuild and the event are
			// skipped, but the control still repaints.
			if(fretLeft != _lastFretLeft || step !=_lastStep)
			{
				_lastFretLeft = fretLeft;
				_lastStep = step;
				_onNotes.Clear();
				int currNote = -1;
				int numNotesInScale = _scale.Nums.Length;
				int firstNoteInScale = -1;
				int octavesCrossed = 0;
				for (int currStr = 0; currStr < _fb.NumStrings; currStr++)
				{
					for (int currFret = fretLeft; currFret < fretRight; currFret++)
					{
						int thisNote = _fb.GetNoteIndex(currStr, currFret);
						if (thisNote != -1)	// -1 = no note
						{
							if (currNote == -1) // first
							{
								firstNoteInScale = currNote = thisNote;
							}
							if (currNote != thisNote)
							{
								// jump to next note if not missing one
								int numNotesToSkip = ((thisNote + numNotesInScale) - currNote) % numNotesInScale;
								if (numNotesToSkip > numNotesInScale / 2)
								{
									continue;
								}
							}
							// Each missing degree is looked for at the box edge; if that fails in
							// step's direction, the direction flips and the same degree is tried
							// again. A degree found in neither direction is passed over, and later
							// degrees keep the flipped direction.
							int fillStep = step;
							while (currNote != thisNote)
							{
								int fillString, fillFret;
								// A forward fill on any string but 0 looks on the string below
								// from fretRight onward; otherwise it looks on the same string
								// from fretLeft-1.
								if ((fillStep == 1) && (currStr != 0))
								{
									//if (step) forward, fill string below might have note at 5th pos
									fillString = currStr - 1; //string below
									fillFret = findNote(fretRight, fillString, fillStep);
								}
								else
								{
									fillString = currStr; // same string
									fillFret = findNote(fretLeft-1, fillString, fillStep);
								}
								if (fillFret != -1 && _fb.GetNoteIndex(fillString, fillFret) == currNote)
								{
									_onNotes.Add(new FretLocation(fillString, fillFret));
								}
								else if (fillStep == step)
								{
									fillStep = -fillStep;
									continue;
								}


								// go to next note in scale
								currNote = (currNote + 1) % (_scale.Nums.Length - 1);
								// reached last valid note, crossed boundary
								if (currNote == firstNoteInScale)
								{
									// Counts each wrap back to the first degree.
									octavesCrossed++;
								}
							}
							// The box note itself, after any fills before it.
							_onNotes.Add(new FretLocation(currStr, currFret));
							// go to next note in scale
							currNote = (currNote + 1) % (_scale.Nums.Length - 1);
							// reached last valid note, crossed boundary
							if (currNote == firstNoteInScale)
							{
								octavesCrossed++;
							}

						}
					}
				}
				// Letter distance mod 7 plus 7 for each wrap; currNote here is the degree after
				// the last note added. E.g. letters 2 to 5 with one wrap: 3 + 7 = 10.
				_noteSpan = ((_scale.GetNoteLetterNum(currNote) - _scale.GetNoteLetterNum(firstNoteInScale) + notesPerOctave)
					% notesPerOctave) + (octavesCrossed*notesPerOctave);
				// Handlers run after _noteSpan is updated, so a listener that reads NoteSpan sees
				// the new value.
				if (_selectionMoved != null)
					_selectionMoved();
			}
			Invalidate();
		}
		private const int notesPerOctave = 7;

		/// <summary>
		/// Height that fits width, using computeBounds' layout with a whole-pixel fret width. E.g.
		/// 752 with 22 frets and 6 strings: 31*7 + 10 = 227.
		/// </summary>
		internal int ComputeHeight(int width)
		{
			int nFrets = defaultNumFrets;
			int nStrings = defaultNumStrings;

			if(_fb != null)
			{
				nFrets = _fb.NumFrets;
				nStrings = _fb.NumStrings;
			}

			int fretWidth = width/(nFrets+2);
			return fretWidth * (nStrings+1) + romanNumeralSize;
		}
	}
}
