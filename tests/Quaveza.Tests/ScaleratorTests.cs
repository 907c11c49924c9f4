/*
 * Exercises the scale viewer end to end through its real widgets. Each test builds a control with
 * Scalerated, then reads results back from the caption text box, the fretboard's selected notes
 * and the related-chord and related-scale boxes. All interaction goes through the Ui helpers,
 * which reach protected handlers and private fields by reflection. Names such as "comboBoxRoot",
 * "_selectBox" and "DoPaint" must therefore match the controls exactly. Each test ends with
 * Ui.Close so the form hosting its control is disposed.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Quaveza.Tests
{
    public class ScaleratorTests
    {
        /// <summary>
        /// Shows a fresh control in its own form, picks the root as a string item and the pattern
        /// as the object Pattern.GetByName returns, then clicks scalerate; a pattern given by name
        /// alone would not match a list item.
        /// </summary>
        static ScaleratorControl Scalerated(string root, string pattern)
        {
            ScaleratorControl sc = Ui.Show(new ScaleratorControl());
            Ui.Find<ComboBox>(sc, "comboBoxRoot").SelectedItem = root;
            Ui.Find<ComboBox>(sc, "comboBoxType").SelectedItem = Pattern.GetByName(pattern);
            Ui.Find<Button>(sc, "buttonScalerate").PerformClick();
            // A fixed 50 ms pump lets the redraw and events caused by the click run before any
            // assertion reads the views.
            Ui.Pump(50);
            return sc;
        }

        /// <summary>
        /// The caption is the main check in most tests of which scale, tuning and handedness are
        /// showing.
        /// </summary>
        static string Caption(ScaleratorControl sc)
        {
            return Ui.Find<TextBox>(sc, "textBoxScaleInEnglish").Text;
        }

        static FretboardControl Fretboard(ScaleratorControl sc)
        {
            return Ui.Find<FretboardControl>(sc, "fretboardControl");
        }

        [Fact]
        public void ScalerateShowsTheScaleInTheSelectionBoxAndEnterDoesTheSame()
        {
            ScaleratorControl sc = Scalerated("C", "major");
            Assert.Equal("C major (Guitar Standard Tuning)", Caption(sc));
            // The box starts at the nut: the low E string's first notes are E, F and G.
            FretLocation[] notes = Fretboard(sc).OnNotes;
            // On string 0, frets 0, 1 and 3 give E, F and G, the C major notes inside a box that
            // starts at the nut.
            Assert.Equal(new[] { 0, 1, 3 }, notes.Where(n => n.StringIndex == 0).Select(n => n.FretIndex));
            // Starting at the nut, the five-fret box covers frets 0 to 4.
            Assert.All(notes, n => Assert.InRange(n.FretIndex, 0, 4));
            // Row 5 of the fretboard's text dump is the low E string; fret 2 (F#) is not in C
            // major, so its cell is "-".
            Assert.Equal("E: |E  |F  |-  |G  |", Fretboard(sc).Fb.ToString().Split('\n')[5].Substring(0, 20));

            // The views told of the new selection read its span, 16 letters here and not 17.
            int spanSeen = -1;
            // Subscribing before the change lets the handler read NoteSpan at the moment the
            // selection event fires.
            Fretboard(sc).SelectionMoved += () => spanSeen = Fretboard(sc).NoteSpan;
            Ui.Find<ComboBox>(sc, "comboBoxType").SelectedItem = Pattern.GetByName("natural minor");
            // Enter in the tuning box scalerates again with the newly picked type, without the
            // button.
            Ui.PressEnter(Ui.Find<TextBox>(sc, "textBoxTuning"));
            Assert.Equal("C natural minor (Guitar Standard Tuning)", Caption(sc));
            Assert.Equal(16, spanSeen);
            Ui.Close(sc);
        }

        static RichTextBoxEx Box(ScaleratorControl sc, string name)
        {
            return Ui.Find<RichTextBoxEx>(sc, name);
        }

        // A point inside the given text of a box.
        static void MouseOnText(RichTextBoxEx box, string text, string handler)
        {
            // GetPositionFromCharIndex gives the top-left corner of the text's first character;
            // the 3 and 5 pixel offsets put the point on the glyph so the box's hit test lands on
            // that text.
            System.Drawing.Point p = box.GetPositionFromCharIndex(box.Text.IndexOf(text));
            Ui.Mouse(box, handler, p.X + 3, p.Y + 5);
        }

        [Fact]
        public void ACustomTuningIsUsedAndAnInvalidOneFallsBackToStandard()
        {
            ScaleratorControl sc = Scalerated("C", "major");
            ComboBox tunings = Ui.Find<ComboBox>(sc, "comboBoxTuning");
            TextBox tuning = Ui.Find<TextBox>(sc, "textBoxTuning");
            // The list's last entry is picked before the text box is given a tuning of its own.
            tunings.SelectedIndex = tunings.Items.Count - 1;
            tuning.Text = "CGCGCE";
            Ui.PressEnter(tuning);
            Assert.Equal("C major (CGCGCE Tuning)", Caption(sc));

            tuning.Text = "EADGBX";
            // PressEnter would block on the modal error box; AnswerErrorBox closes it from a timer
            // and returns its message.
            string message = Ui.AnswerErrorBox(() => Ui.PressEnter(tuning));
            Assert.Equal("You can't use 'X' in a tuning. Using standard tuning.", message);
            Assert.Equal("C major (Guitar Standard Tuning)", Caption(sc));
            Assert.Equal(0, tunings.SelectedIndex);
            Assert.Equal("EADGBE", tuning.Text);

            // Back to the custom tuning while the standard one is picked.
            Ui.Find<SplitButton>(sc, "splitButtonBack").PerformClick();
            // The history entry keeps its own tuning, so the caption names CGCGCE again even
            // though the list shows standard.
            Assert.Equal("C major (CGCGCE Tuning)", Caption(sc));
            Ui.Close(sc);
        }

        [Fact]
        public void DraggingTheSelectionBoxMovesTheNotesInTabAndStaff()
        {
            ScaleratorControl sc = Scalerated("C", "major");
            FretboardControl fbc = Fretboard(sc);
            TabControl tab = Ui.Find<TabControl>(sc, "tabControl");
            // The tab is rendered before the drag so its pixels can be compared afterwards.
            System.Drawing.Bitmap before = Render(tab);
            System.Drawing.RectangleF box = (System.Drawing.RectangleF)Ui.Field(fbc, "_selectBox");
            float fretWidth = (float)Ui.Field(fbc, "_fretWidth");
            // The drag starts from the centre of the private selection rectangle, so the press
            // lands inside the box.
            int x = (int)(box.Left + box.Width / 2), y = (int)(box.Top + box.Height / 2);

            Ui.Mouse(fbc, "OnMouseDown", x, y);
            // Five fret widths move the box from frets 0 to 4 to around 5 to 9; the assertion
            // allows frets 4 to 10.
            Ui.Mouse(fbc, "OnMouseMove", x + (int)(5 * fretWidth), y);
            Ui.Mouse(fbc, "OnMouseUp", x + (int)(5 * fretWidth), y);

            Assert.All(fbc.OnNotes, n => Assert.InRange(n.FretIndex, 4, 10));
            // A changed bitmap shows that the tab view redrew for the new notes.
            Assert.NotEqual(Pixels(before), Pixels(Render(tab)));
            Ui.Close(sc);
        }

        /// <summary>
        /// Drawing through DoPaint onto a bitmap the size of the control produces an image without
        /// needing the screen.
        /// </summary>
        static System.Drawing.Bitmap Render(Control control)
        {
            System.Drawing.Bitmap bm = new System.Drawing.Bitmap(control.Width, control.Height);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bm))
            {
                Ui.Raise(control, "DoPaint", g, new System.Drawing.Rectangle(0, 0, control.Width, control.Height));
            }
            return bm;
        }

        /// <summary>
        /// Encoding the BMP bytes as base64 gives a string, so two renders compare by value with
        /// Assert.Equal.
        /// </summary>
        static string Pixels(System.Drawing.Bitmap bm)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            bm.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            return System.Convert.ToBase64String(ms.ToArray());
        }

        [Fact]
        public void RelatedChordsAreLinksWhoseHoverHighlightsTheirNotes()
        {
            ScaleratorControl sc = Scalerated("C", "major");
            RichTextBoxEx chords = Box(sc, "richTextBoxRelatedChords");
            Assert.StartsWith("Contained in this scale: C, F, G, Dm, Em, Am", chords.Text);
            // B D F A is half-diminished, not a diminished seventh.
            Assert.DoesNotContain("Bdim7", chords.Text);

            MouseOnText(chords, "Dm", "OnMouseMove");
            // D, F and A, counted from A = 0.
            Assert.Equal(new[] { 5, 8, 0 }, Fretboard(sc).HoveredNoteNums);
            // Leaving the box must clear the highlight the hover set.
            Ui.Raise(chords, "OnMouseLeave", System.EventArgs.Empty);
            Assert.Empty(Fretboard(sc).HoveredNoteNums);
            Ui.Close(sc);

            // A second control checks the other section of chords, the ones played with the
            // pentatonic minor.
            sc = Scalerated("A", "pentatonic minor");
            Assert.Contains("Often played with this scale: A7, D7, E7, Bm, C#m, F#m", Box(sc, "richTextBoxRelatedChords").Text);
            Ui.Close(sc);
        }

        [Fact]
        public void RelatedScalesAreListedAndClickingOneScaleratesIt()
        {
            ScaleratorControl sc = Scalerated("C", "major");
            RichTextBoxEx scales = Box(sc, "richTextBoxRelatedScales");
            // The other names are the same seven notes heard from other roots, such as D dorian.
            Assert.StartsWith("Other names for this scale: A natural minor, A melodic minor (descending), D dorian, E phrygian, F lydian, G mixolydian, B locrian", scales.Text);
            Assert.Contains("Other major scales: C pentatonic major", scales.Text);

            MouseOnText(scales, "D dorian", "OnMouseClick");
            // The click's effect is awaited for up to 2000 ms, ending as soon as the caption
            // changes.
            Ui.Pump(2000, () => Caption(sc).StartsWith("D dorian"));
            Assert.Equal("D dorian (Guitar Standard Tuning)", Caption(sc));
            Ui.Close(sc);
        }

        [Fact]
        public void ClickingARelatedChordTellsTheHost()
        {
            ScaleratorControl sc = Scalerated("C", "major");
            string clicked = null;
            Tuning clickedTuning = null;
            // The host event hands over both the chord's name and the tuning it should be shown
            // in.
            sc.ChordClicked += (name, tuning) => { clicked = name; clickedTuning = tuning; };
            MouseOnText(Box(sc, "richTextBoxRelatedChords"), "Dm", "OnMouseClick");
            Ui.Pump(2000, () => clicked != null);
            Assert.Equal("Dm", clicked);
            // Assert.Same requires the very instance from StandardTunings, not an equal one.
            Assert.Same(Tuning.StandardTunings[0], clickedTuning);
            Ui.Close(sc);
        }

        [Fact]
        public void BackAndForwardAndTheirListsReturnToEarlierScales()
        {
            ScaleratorControl sc = Scalerated("C", "major");
            ComboBox root = Ui.Find<ComboBox>(sc, "comboBoxRoot");
            ComboBox type = Ui.Find<ComboBox>(sc, "comboBoxType");
            Button scalerate = Ui.Find<Button>(sc, "buttonScalerate");
            root.SelectedItem = "D";
            type.SelectedItem = Pattern.GetByName("dorian");
            scalerate.PerformClick();
            root.SelectedItem = "E";
            type.SelectedItem = Pattern.GetByName("phrygian");
            scalerate.PerformClick();
            SplitButton back = Ui.Find<SplitButton>(sc, "splitButtonBack");
            SplitButton forward = Ui.Find<SplitButton>(sc, "splitButtonForward");
            // The back list is newest first: D dorian, then the starting C major; forward is off
            // at the newest entry.
            Assert.Equal(new[] { "D dorian", "C major" }, back.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
            Assert.False(forward.Enabled);

            back.PerformClick();
            Assert.Equal("D dorian (Guitar Standard Tuning)", Caption(sc));
            forward.PerformClick();
            Assert.Equal("E phrygian (Guitar Standard Tuning)", Caption(sc));

            // The arrow part opens the list instead of going back.
            Ui.Mouse(back, "OnMouseDown", back.Width - 3, back.Height / 2);
            Ui.Mouse(back, "OnMouseUp", back.Width - 3, back.Height / 2);
            Assert.True(back.ContextMenuStrip.Visible);
            Assert.Equal("E phrygian (Guitar Standard Tuning)", Caption(sc));
            // A click on an item, as Mono raises it from the list's mouse-up.
            Ui.Raise(back.ContextMenuStrip, "OnItemClicked", new ToolStripItemClickedEventArgs(back.ContextMenuStrip.Items[1]));
            // The list opened by the arrow is closed so it does not stay open.
            back.ContextMenuStrip.Close();
            Assert.Equal("C major (Guitar Standard Tuning)", Caption(sc));
            // After jumping back two entries, the forward list holds the skipped scales, nearest
            // first.
            Assert.Equal(new[] { "D dorian", "E phrygian" }, forward.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
            Ui.Close(sc);
        }

        [Fact]
        public void ListenPlaysTheSelectedNotesInOrderHighlightingEach()
        {
            ScaleratorControl sc = Scalerated("C", "major");
            FretboardControl fbc = Fretboard(sc);
            FretLocation[] notes = fbc.OnNotes;
            System.Collections.Generic.List<FretLocation> highlighted = new System.Collections.Generic.List<FretLocation>();
            // The done check runs on each pump step, records each newly highlighted note, and ends
            // once something was highlighted and the highlight is gone again, that is when
            // playback has finished.
            int[][] messages = Ui.MidiLog(() => Ui.Find<Button>(sc, "buttonListen").PerformClick(), () =>
            {
                if (fbc.HighlightedNote != null && !highlighted.Contains(fbc.HighlightedNote))
                    highlighted.Add(fbc.HighlightedNote);
                return highlighted.Count > 0 && fbc.HighlightedNote == null;
            });

            Tuning standard = Tuning.StandardTunings[0];
            // Take limits the check to the first notes.Length note-ons, which must follow the
            // selected notes in order.
            Assert.Equal(notes.Select(n => (int)n.GetMidiNoteNum(standard)), Ui.NotesOn(messages).Take(notes.Length));
            // The clean electric guitar, program 27 counted from 0, is chosen before the first note.
            Assert.Contains(messages.TakeWhile(m => m[0] != 0x90), m => m[0] == 0xc0 && m[1] == 27);
            Assert.Equal(notes.Length, highlighted.Count);
            Ui.Close(sc);
        }

        [Fact]
        public void PrintPreviewAndPrintRenderTheScale()
        {
            ScaleratorControl sc = Scalerated("C", "major");
            // The printer gets the same fretboard, tab and notation views and caption the control
            // shows.
            ScalePrinter doc = new ScalePrinter(Fretboard(sc), Ui.Find<TabControl>(sc, "tabControl"),
                Ui.Find<NotationControl>(sc, "notationControl"), Caption(sc));
            System.Drawing.Printing.PreviewPrintController preview = new System.Drawing.Printing.PreviewPrintController();
            // A preview controller renders pages into memory, so the page count can be checked;
            // one page is expected.
            doc.PrintController = preview;
            doc.Print();
            Assert.Single(preview.GetPreviewPageInfo());

            // A standard controller prints for real; the test only checks that this completes.
            doc.PrintController = new System.Drawing.Printing.StandardPrintController();
            doc.Print();
            Ui.Close(sc);
        }

        [Fact]
        public void LeftHandedMirrorsTheNeckAndSaysSo()
        {
            ScaleratorControl sc = Scalerated("C", "major");
            FretboardControl fbc = Fretboard(sc);
            // Lefty is set on the host, and the pump gives it time to reach the fretboard and
            // redraw.
            sc.Lefty = true;
            Ui.Pump(100);
            Assert.Equal("C major (Guitar Standard Tuning) - Left Handed", Caption(sc));
            Assert.True(fbc.Lefty);
            // The selection box stays over the nut, which is now at the right.
            System.Drawing.RectangleF box = (System.Drawing.RectangleF)Ui.Field(fbc, "_selectBox");
            // With the neck mirrored, the nut and the box over it lie in the right half.
            Assert.True(box.Left > fbc.Width / 2);
            Ui.Close(sc);
        }
    }
}
