/*
 * Drives the Chord Designer as a user would. Clicks land on fretboard cells whose pixel centres
 * are worked out from the board's own layout fields. The results text, tooltips, tunings, sound,
 * printing and the host event are then checked against what those clicks produce. Each test builds
 * a fresh designer and refreshes its board before any cell is computed, then closes the designer
 * at the end.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Quaveza.Tests
{
    public class ChordDesignerTests
    {
        /// <summary>
        /// The board's drawn fret count; Cell needs it to mirror a fret on a left-handed board,
        /// where fret f lands in column 15 - f.
        /// </summary>
        const int numFrets = 15;

        static ChordDesignerForm Designer()
        {
            // Its board is refreshed before the designer is handed to a test, ahead of any Cell
            // computation.
            ChordDesignerForm cd = Ui.Show(new ChordDesignerForm());
            Board(cd).Refresh();
            return cd;
        }

        static DesignerFretboardControl Board(ChordDesignerForm cd)
        {
            return Ui.Find<DesignerFretboardControl>(cd, "fbControl");
        }

        static string Results(ChordDesignerForm cd)
        {
            // The results box holds the chord names as plain text, separated by commas.
            return Ui.Find<RichTextBoxEx>(cd, "richTextBoxResults").Text;
        }

        // The middle of a fret's cell on a string, as the board is drawn; stringIndex 6 is the
        // barre row above the strings.
        static Point Cell(DesignerFretboardControl fb, int stringIndex, int fret)
        {
            float fretWidth = (float)Ui.Field(fb, "fretWidth");
            float left = (float)Ui.Field(fb, "leftOffset");
            float top = (float)Ui.Field(fb, "topOffset");
            // Right handed, fret 3 is column 3 and its centre sits 2.5 fret widths past
            // leftOffset; left handed it is column 12, at 11.5 widths. Fret 0 gives column 0, half
            // a width left of leftOffset.
            int column = fb.Lefty ? numFrets - fret : fret;
            // Rows run from the top in reverse string order. With six strings, stringIndex 0 is
            // row 5 and stringIndex 5 is row 0. The barre row 6 is row -1, one fret width above
            // topOffset.
            return new Point((int)(left + (column - 0.5f) * fretWidth),
                (int)(top + (fb.Tuning.NoteNums.Length - 1 - stringIndex) * fretWidth));
        }

        static void Click(DesignerFretboardControl fb, int stringIndex, int fret)
        {
            Point p = Cell(fb, stringIndex, fret);
            Ui.Mouse(fb, "OnMouseClick", p.X, p.Y);
        }

        // Fingers a shape such as "x32010", low string first.
        static void Finger(DesignerFretboardControl fb, string shape)
        {
            for (int i = 0; i < shape.Length; i++)
            {
                // Digits become frets by subtracting '0', so a shape can only reach frets 0 to 9;
                // strings marked 'x' are left as they are.
                if (shape[i] != 'x')
                    Click(fb, i, shape[i] - '0');
            }
        }

        static string ToolTip(DesignerFretboardControl fb, int stringIndex, int fret)
        {
            // The board's OnToolTipPopup is asked for the text at the cell's middle, with no
            // tooltip object passed.
            return (string)Ui.Raise(fb, "OnToolTipPopup", null, Cell(fb, stringIndex, fret));
        }

        [Fact]
        public void ClickingFretsNamesTheChord()
        {
            ChordDesignerForm cd = Designer();
            DesignerFretboardControl fb = Board(cd);
            Finger(fb, "x32010");
            // The shape reads low string first, so the skipped low E shows as -1 and the other
            // strings keep their digits.
            Assert.Equal(new[] { -1, 3, 2, 0, 1, 0 }, fb.FingeredFrets);
            // Only the first of the comma-separated names is compared.
            Assert.Equal("C", Results(cd).Split(',')[0].Trim());

            // A marked fret clicked again leaves its string unplayed.
            Click(fb, 1, 3);
            Assert.Equal(-1, fb.FingeredFrets[1]);
            // The barre row sets every string.
            Click(fb, 6, 2);
            // The barre replaces the whole fingering, including the string just left unplayed, and
            // the name is then checked by its start.
            Assert.Equal(new[] { 2, 2, 2, 2, 2, 2 }, fb.FingeredFrets);
            Assert.StartsWith("F#m11", Results(cd));
            Ui.Close(cd);
        }

        [Fact]
        public void AllStringsUnplayedAndAllStringsOpen()
        {
            ChordDesignerForm cd = Designer();
            DesignerFretboardControl fb = Board(cd);
            // With every string open in standard tuning the notes are E, A, D, G, B and E, which
            // are named Em11 first.
            Ui.Find<Button>(cd, "buttonOpenAll").PerformClick();
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, fb.FingeredFrets);
            Assert.StartsWith("Em11", Results(cd));
            Ui.Find<Button>(cd, "buttonClearAll").PerformClick();
            Assert.Equal(new[] { -1, -1, -1, -1, -1, -1 }, fb.FingeredFrets);
            // Clearing leaves no names, so the box shows its help text instead of being empty.
            Assert.Equal("Use the fretboard above to design your chord. Chord names will appear here.", Results(cd));
            Ui.Close(cd);
        }

        [Fact]
        public void ATuningIsPickedOrTypedAndAnInvalidOneIsRefused()
        {
            ChordDesignerForm cd = Designer();
            DesignerFretboardControl fb = Board(cd);
            ComboBox tunings = Ui.Find<ComboBox>(cd, "comboBoxTuning");
            TextBox tuning = Ui.Find<TextBox>(cd, "textBoxTuning");
            Button update = Ui.Find<Button>(cd, "buttonUpdateTuning");

            tunings.Focus();
            // Picking a list entry only fills the text box. The board keeps its tuning until
            // Update is clicked, and then holds that very standard object.
            tunings.SelectedIndex = 4;
            Assert.Equal("DADGBE", tuning.Text);
            update.PerformClick();
            Assert.Same(Tuning.StandardTunings[4], fb.Tuning);

            tuning.Focus();
            tuning.Text = "CGCGCE";
            // Typed text that matches no list entry selects the list's last item.
            Assert.Equal(tunings.Items.Count - 1, tunings.SelectedIndex);
            Ui.PressEnter(tuning);
            Assert.Equal("CGCGCE", fb.Tuning.NoteString);
            // Enter applies the typed tuning, and Update then has nothing left to apply.
            Assert.False(update.Enabled);

            tuning.Text = "EADGBX";
            // The refused tuning brings up an error box with the same message Tuning gives, and
            // the board keeps the tuning it had.
            Assert.Equal("You can't use 'X' in a tuning.", Ui.AnswerErrorBox(() => update.PerformClick()));
            Assert.Equal("CGCGCE", fb.Tuning.NoteString);
            Ui.Close(cd);
        }

        [Fact]
        public void ListenPlaysTheChordOnTheTuningsInstrument()
        {
            ChordDesignerForm cd = Designer();
            Finger(Board(cd), "x32010");
            // The second delegate waits up to 5000 ms on the player before returning true.
            int[][] messages = Ui.MidiLog(() => Ui.Find<Button>(cd, "buttonListen").PerformClick(),
                () => { SimpleMidiLib.MidiPlayer.Instance.Join(5000); return true; });
            // C3 E3 G3 C4 E4, one after another, after the clean electric guitar is chosen.
            Assert.Equal(new[] { 48, 52, 55, 60, 64 }, Ui.NotesOn(messages));
            // Only messages before the first note-on, status 0x90, are searched, so the program
            // change, status 0xc0 to 27, has to come before any note.
            Assert.Contains(messages.TakeWhile(m => m[0] != 0x90), m => m[0] == 0xc0 && m[1] == 27);
            Ui.Close(cd);
        }

        [Fact]
        public void PrintPreviewRendersTheChordOnOnePage()
        {
            ChordDesignerForm cd = Designer();
            Finger(Board(cd), "x32010");
            // A DesignerPrinter is built directly from the board and a single name, with no print
            // dialog.
            ChordDesignerForm.DesignerPrinter doc = new ChordDesignerForm.DesignerPrinter(Board(cd), new[] { "C" });
            System.Drawing.Printing.PreviewPrintController preview = new System.Drawing.Printing.PreviewPrintController();
            doc.PrintController = preview;
            doc.Print();
            // The preview controller records each printed page, so one entry means the chord fit
            // on one page.
            Assert.Single(preview.GetPreviewPageInfo());
            Ui.Close(cd);
        }

        [Fact]
        public void ClickingAChordNameTellsTheHostWithTheFingeringWhenItIsCompact()
        {
            ChordDesignerForm cd = Designer();
            DesignerFretboardControl fb = Board(cd);
            RichTextBoxEx results = Ui.Find<RichTextBoxEx>(cd, "richTextBoxResults");
            List<object[]> clicked = new List<object[]>();
            // The handler stores the name, the tuning and the fingering of each click.
            cd.ChordClicked += (name, tuning, frets) => clicked.Add(new object[] { name, tuning, frets });

            Finger(fb, "x32010");
            Point p = results.GetPositionFromCharIndex(0);
            // The point lies just inside character 0, where the first name, C, starts.
            Ui.Mouse(results, "OnMouseClick", p.X + 3, p.Y + 5);
            // The link's click is passed on through BeginInvoke, so messages must be pumped before
            // the handler runs.
            Ui.Pump(2000, () => clicked.Count == 1);
            Assert.Equal("C", clicked[0][0]);
            Assert.Same(Tuning.StandardTunings[0], clicked[0][1]);
            // The fingering arrives as a List<int> in string order, with -1 for the unplayed
            // string.
            Assert.Equal(new[] { -1, 3, 2, 0, 1, 0 }, (List<int>)clicked[0][2]);

            // Frets 1 to 8 are too far apart to be one hand position.
            Ui.Find<Button>(cd, "buttonClearAll").PerformClick();
            // This plays frets 8, 0, 1 and 0 with two strings unplayed; a name still arrives, but
            // the fingering comes back null.
            Finger(fb, "8xx010");
            Ui.Mouse(results, "OnMouseClick", p.X + 3, p.Y + 5);
            Ui.Pump(2000, () => clicked.Count == 2);
            Assert.Null(clicked[1][2]);

            // Once the names give way to the help text, a click there names nothing.
            Ui.Find<Button>(cd, "buttonClearAll").PerformClick();
            Ui.Mouse(results, "OnMouseClick", p.X + 3, p.Y + 5);
            // A fixed pump gives any late click time to arrive before the count is checked.
            Ui.Pump(300);
            Assert.Equal(2, clicked.Count);
            Ui.Close(cd);
        }

        [Fact]
        public void EditChordShowsAFingeringAboveTheCapo()
        {
            ChordDesignerForm cd = Designer();
            cd.EditChord(new ChordLib.Fingering(new[] { -1, 3, 2, 0, 1, 0 }), Tuning.StandardTunings[0], 2);
            // Every played fret rises by the capo's 2, while -1 stays unplayed.
            Assert.Equal(new[] { -1, 5, 4, 2, 3, 2 }, Board(cd).FingeredFrets);
            // The C shape moved up two frets sounds a whole tone higher, so it is named D.
            Assert.Equal("D", Results(cd).Split(',')[0].Trim());
            Ui.Close(cd);
        }

        [Fact]
        public void TooltipsNameWhatAClickThereWouldDo()
        {
            ChordDesignerForm cd = Designer();
            DesignerFretboardControl fb = Board(cd);
            // Strings are numbered from the high string, so stringIndex 1 is String 5; the A
            // string at fret 3 gives C.
            Assert.Equal("String 5, Fret 3: C", ToolTip(fb, 1, 3));
            Assert.Equal("String 4, Open: D", ToolTip(fb, 2, 0));
            // On the barre row a fret names a barre, and fret 0 opens all strings.
            Assert.Equal("Barre fret 2", ToolTip(fb, 6, 2));
            Assert.Equal("All strings open", ToolTip(fb, 6, 0));
            Click(fb, 1, 3);
            // Once a fret is marked, its tip offers the click that unplays it.
            Assert.Equal("Click to mark string 5 unplayed", ToolTip(fb, 1, 3));

            // Left handed, the frets run the other way and the tip follows them.
            cd.Lefty = true;
            fb.Refresh();
            // Cell follows Lefty, so string 0 at fret 5 is still the low E string's A.
            Assert.Equal("String 6, Fret 5: A", ToolTip(fb, 0, 5));
            Ui.Close(cd);
        }

        [Fact]
        public void LeftHandedMirrorsTheFrets()
        {
            ChordDesignerForm cd = Designer();
            DesignerFretboardControl fb = Board(cd);
            // The point of string 1, fret 3, while the board is still right handed.
            Point right = Cell(fb, 1, 3);
            cd.Lefty = true;
            Assert.True(fb.Lefty);
            fb.Refresh();
            Click(fb, 1, 3);
            Assert.Equal(3, fb.FingeredFrets[1]);
            // Fret 3 is now column 12, which lies right of the column 3 point taken before.
            Assert.True(Cell(fb, 1, 3).X > right.X);
            Ui.Close(cd);
        }
    }
}
