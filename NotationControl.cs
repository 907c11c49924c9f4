/*
 * Draws the notes selected on a FretboardControl as treble-clef notation: a five-line staff, the
 * scale's key signature and one note per selected fret, with ledger lines, accidentals and an
 * optional highlight. Scalerated supplies the FretBoard and links this control once to a
 * FretboardControl; that control's SelectionMoved event and changes to HighlightedNote both
 * trigger a repaint. Screen painting goes through OnPaint. DoPaint lets ScalePrinter draw the same
 * picture into a rectangle of a printer Graphics by moving the origin to that rectangle.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Quaveza
{
	public class NotationControl : System.Windows.Forms.UserControl
	{

        /// <summary>
        /// Vertical pixels between staff lines; one staff position, a line or a space, is half of
        /// this, 5 pixels.
        /// </summary>
        const int staffStep = 10;
        const int hMargin = 20;   // width of right/left margins, in pixels
        const int keySigWidth = 30; // maximum width of the key signature, in pixels

        const int notesOnStaff = 9; // Number of positions on the staff
        const int topNote = 5; // top staff position is F
        const int notesPerOctave = 7; // To find interval between notes in staffspaces

        /// <summary>
        /// Set by Scalerated; while it is null, only an empty staff is painted.
        /// </summary>
        FretBoard _fb;
        FretboardControl _fretboardControl;

        Bitmap _noteBmUp;
        Bitmap _noteBmDown;
        Bitmap _halfNoteBmUp;
        Bitmap _halfNoteBmDown;
        Bitmap _sharpBm;
        Bitmap _flatBm;
        Bitmap _naturalBm;
        Bitmap _trebleClefBm;

        FretLocation _highlightedNote;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public NotationControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

            // Make it double-buffered
            this.SetStyle(
                ControlStyles.UserPaint | // We paint ourselves
                ControlStyles.Opaque | // No background painting
                ControlStyles.AllPaintingInWmPaint | // Don't erase background
                ControlStyles.DoubleBuffer, // Enable double-buffering
                true);

            // Each image is loaded from an embedded resource scoped to this type's namespace and
            // is released in Dispose.
            _noteBmUp = new Bitmap(this.GetType(), "quarternoteup.gif");
            _noteBmDown = new Bitmap(this.GetType(), "quarternotedown.gif");
            _halfNoteBmUp = new Bitmap(this.GetType(), "halfnoteup.gif");
            _halfNoteBmDown = new Bitmap(this.GetType(), "halfnotedown.gif");
            _sharpBm = new Bitmap(this.GetType(), "sharp.gif");
            _flatBm = new Bitmap(this.GetType(), "flat.gif");
            _naturalBm = new Bitmap(this.GetType(), "natural.png");
            _trebleClefBm = new Bitmap(this.GetType(), "trebleclef.gif");
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				foreach (Bitmap bm in new Bitmap[] { _noteBmUp, _noteBmDown, _halfNoteBmUp, _halfNoteBmDown, _sharpBm, _flatBm, _naturalBm, _trebleClefBm })
					bm.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Name = "NotationControl";
            this.Size = new System.Drawing.Size(816, 192);
		}
		#endregion

        /// <summary>
        /// Only the first FretboardControl passed is stored and subscribed to, so repeated calls
        /// replace the FretBoard without adding more SelectionMoved handlers.
        /// </summary>
        public void Scalerated(FretBoard fb, FretboardControl fbc)
        {
            this._fb = fb;
            if (_fretboardControl == null)
            {
                _fretboardControl = fbc;
                fbc.SelectionMoved +=new FretboardControl.SelectionMovedDelegate(fbc_SelectionMoved);
            }
            Invalidate();
        }

        public FretLocation HighlightedNote
        {
            get { return _highlightedNote; }
            set
            {
                // A repaint happens only when the new location differs by the != comparison, so
                // setting the same value again does not repaint.
                if (value != _highlightedNote)
                {
                    _highlightedNote = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Draws the five lines from paddingTop downward, staffStep apart, with a bar line at each
        /// margin and the clef at the left; the top line is position 0 in the note arithmetic
        /// below.
        /// </summary>
        private void DrawStaff(Graphics g, Rectangle bounds, int paddingTop)
        {
            g.DrawLine(SystemPens.WindowText, hMargin, 0, hMargin, paddingTop + staffStep * 4);
            int right = bounds.Width - hMargin;
            g.DrawLine(SystemPens.WindowText, right, 0, right, paddingTop + staffStep * 4);

            for (int i = 0; i < 5; i++)
            {
                int y = paddingTop + i * staffStep;
                g.DrawLine(SystemPens.WindowText, hMargin, y, right, y);
            }

            g.DrawImageUnscaled(_trebleClefBm, hMargin, paddingTop);
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            DoPaintNoTransform(e.Graphics, ClientRectangle);
        }
        /// <summary>
        /// Paints into a rectangle of a Graphics supplied by a caller. It clips to bounds and
        /// shifts the origin to the rectangle's top-left corner so DoPaintNoTransform can draw from
        /// (0,0), then restores the caller's transform and clip.
        /// </summary>
        internal void DoPaint(Graphics g, Rectangle bounds)
        {
            RectangleF clipSave = g.ClipBounds;
            g.SetClip(bounds);

            System.Drawing.Drawing2D.Matrix transformSave = g.Transform;
            System.Drawing.Drawing2D.Matrix m = new System.Drawing.Drawing2D.Matrix();
            m.Translate(bounds.Left, bounds.Top, System.Drawing.Drawing2D.MatrixOrder.Append);
            g.Transform = m;

            DoPaintNoTransform(g, bounds);

            g.Transform = transformSave;

            g.SetClip(clipSave);
            transformSave.Dispose();
            m.Dispose();

        }
        private void DoPaintNoTransform(Graphics g, Rectangle bounds)
		{
			g.Clear(SystemColors.Window);

            // Without a FretBoard there are no notes to place, so a bare staff is drawn at the
            // top.
            if (_fb == null)
            {
                DrawStaff(g, bounds, 0);
                return;
            }

            SizeF messageSize;
            using (Font font = new Font(FontFamily.GenericSerif, 10)) {
                messageSize = g.MeasureString("Note: Octave may be adjusted to better fit staff.", font);
                g.DrawString("Note: Octave may be adjusted to better fit staff.", font, SystemBrushes.WindowText,
                    bounds.Width / 2 - messageSize.Width / 2,
                    bounds.Height - messageSize.Height);
            }

            FretLocation[] notes = _fretboardControl.OnNotes;
            int nNotes = notes.Length;
            // Shares the width left after the key signature area and a fixed 50 pixels evenly
            // among the notes. An 816-pixel control with 8 notes gives round(736/8) = 92 pixels
            // per note, and the first note is centred at round(46 + 30) + 20 = 96.
            int noteWidth = (int)Math.Round((bounds.Width - keySigWidth - 50.0) / nNotes);
            int x = (int)Math.Round(noteWidth / 2f + keySigWidth) + hMargin;

            // If descending, start at right side of staff
            if (_fb.scale.Dir == Direction.Down)
            {
                x += (nNotes - 1) * noteWidth;
            }

            int octaveOffset = 0;

            // Only the first note's letter sets the starting octave offset; letters run from A = 0
            // to G = 6.
            int noteNum = _fb.GetNoteLetterNum(notes[0].StringIndex, notes[0].FretIndex);

            // Positions count downward in half staff-steps from the top line, with the bottom line
            // at 8, so before any octave offset A gives 12 and G gives 6.
            int y = notesPerOctave - (noteNum - topNote);
            // Raises octaveOffset by whole octaves until the first note sits at or below position
            // 9. Every later note then starts from a fixed low point and climbs from there.
            while(y + octaveOffset < notesOnStaff) {
                octaveOffset += notesPerOctave;
            }
            y += octaveOffset;
            int prevY = y;

            int noteSpan = _fretboardControl.NoteSpan;

            // Centres the staff in the space above the message, raised by a quarter of NoteSpan
            // steps. The next line then places the first note a fixed noteSpan - 1 positions below
            // that base, whatever its position. With a height of 192, a 16-pixel message and a
            // NoteSpan of 8, this gives 80 - 20 + 15 = 75; a first note at y = 10 then subtracts
            // 15, leaving 60.
            int yOfTop = (bounds.Height - (int)messageSize.Height - 15) / 2 - (noteSpan * staffStep / 4) + 15;

            yOfTop += ((noteSpan - y - 1) * staffStep / 2);

            DrawStaff(g, bounds, yOfTop);
            KeySignature keySig = _fb.scale.GetKeySignature();
            Image accBm = keySig.accidental == '#' ? _sharpBm : _flatBm;
            int keySigY = yOfTop - 19;
            x = 40;
            foreach (int n in keySig.notes)
            {
                // Places F (5) on the top line and C (2) three positions lower, 15 pixels down.
                // Each symbol sits 5 pixels to the right of the previous one, starting at x = 40,
                // and keySigY lifts the images 19 pixels above the staff top.
                int accidentalY = ((notesPerOctave - n + topNote) % notesPerOctave) * (staffStep / 2) + keySigY;
                g.DrawImage(accBm, x, accidentalY);
                x += 5;
            }


            x = (int)Math.Round(noteWidth / 2f + keySigWidth) + hMargin;
            
            
            if (_fb.scale.Dir == Direction.Down)
            {
                x += (nNotes - 1) * noteWidth;
            }

            // Letters altered by an accidental earlier in this run and not yet cancelled; a later
            // plain spelling of such a letter gets a natural sign.
            List<int> midChange = new List<int>();

            foreach (FretLocation onNote in notes)
            {
                int stringInd = onNote.StringIndex;
                int fretInd = onNote.FretIndex;
                noteNum = _fb.GetNoteLetterNum(stringInd,fretInd);

                // If the note would sit lower than the previous one, it is raised an octave and
                // the offset follows, so the run only climbs or repeats on the staff. After C at
                // 10 and D at 9, an A computes 12 and is moved to 5.
                y = notesPerOctave - (noteNum - topNote) + octaveOffset;
                if (y > prevY)
                {
                    y -= notesPerOctave;
                    octaveOffset -= notesPerOctave;
                }

                prevY = y;

                if (y >= 10)
                {
                    for (int spaceNum = 10; spaceNum < y + 1; spaceNum += 2) 
                    {
                        int spaceY = spaceNum * staffStep / 2 + yOfTop;
                        g.DrawLine(SystemPens.WindowText, x - 5, spaceY, x + 15, spaceY);
                    }
                }
                else if (y < -1) {
                    for (int spaceNum = 0; spaceNum > y - 1; spaceNum -= 2) 
                    {
                        int spaceY = spaceNum * staffStep / 2 + yOfTop;
                        g.DrawLine(SystemPens.WindowText, x - 5, spaceY, x + 15, spaceY);
                    }
                }

                int noteY = y * staffStep / 2 - 5 + yOfTop;
                int noteTop = noteY;

                // Degree index 0 is the root, which is drawn as a half note.
                bool isHalf = _fb.GetNoteIndex(stringInd,fretInd) == 0;
                Bitmap noteBm;
                // Notes below the middle line, position 4, use the stem-up image, drawn 22 pixels
                // higher than noteY.
                if (y > 4)
                {
                    noteBm = isHalf ? _halfNoteBmUp : _noteBmUp;
                    noteTop -= 22;

                }
                else
                {
                    noteBm = isHalf ? _halfNoteBmDown : _noteBmDown;

                }

                if (HighlightedNote != null && HighlightedNote.Is(stringInd, fretInd))
                {
                    g.FillEllipse(Brushes.Yellow, new Rectangle(x-2, noteTop-2, noteBm.Width+4, noteBm.Height+4));
                }

                // A name longer than one character carries an accidental. The sign is drawn only
                // when the letter is not in the key signature and was not already altered earlier,
                // and it always uses the key signature's own sign.
                if (_fb.GetNoteName(stringInd, fretInd).Length > 1 && Array.IndexOf(keySig.notes, noteNum) == -1)
                {
                    if (!midChange.Contains(noteNum))
                    {
                        Bitmap noteAccBm = keySig.accidental == '#' ? _sharpBm : _flatBm;

                        g.DrawImage(noteAccBm, new Rectangle(x - noteAccBm.Width, noteY - 5,
                            noteAccBm.Width, 20));
                        midChange.Add(noteNum);
                    }
                }
                else
                {
                    if (midChange.Contains(noteNum))
                    {

                        Bitmap noteAccBm = _naturalBm;

                        g.DrawImage(noteAccBm, new Rectangle(x - noteAccBm.Width - 2, noteY - 5,
                            noteAccBm.Width - 2, 20 ));
                        midChange.Remove(noteNum);
                    }
                }

                
                g.DrawImage(noteBm, x, noteTop);

                // x moves by noteWidth scaled by Dir's integer value, in step with the right-hand
                // start used for Down.
                x += noteWidth * (int)_fb.scale.Dir;
            }
        }

        /// <summary>
        /// Any move of the selection on the linked fretboard repaints the notation.
        /// </summary>
        private void fbc_SelectionMoved()
        {
            Invalidate();
        }
    }
}
