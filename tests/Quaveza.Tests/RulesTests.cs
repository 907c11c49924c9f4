/*
 * Calls the model classes directly: chord names from interval lists, scale spelling and key
 * signatures, tuning parsing, fretboard marking, pattern reuse and history. Controls are made only
 * to measure how printed views share a page. Notes are numbered from A, so 3 is C.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Quaveza.Tests
{
    // The rules the Scalerator and the Chord Designer rest on: naming, spelling, tunings, history, pages.
    public class RulesTests
    {
        [Fact]
        public void ChordsAreNamedFromTheirIntervals()
        {
            ChordDesignerForm cd = new ChordDesignerForm();
            // Root 3 is C, and with -1 no slash bass is given.
            Func<int[], string> name = intervals => cd.nameChordFromIntervals(3, new List<int>(intervals), -1);
            Assert.Equal("C", name(new[] { 4, 7 }));
            Assert.Equal("Cm", name(new[] { 3, 7 }));
            Assert.Equal("Cdim7", name(new[] { 3, 6, 9 }));
            // Both share the minor third and flat fifth of dim7 and are told apart by the seventh:
            // 9 gives dim7, 10 gives m7b5.
            Assert.Equal("Cm7b5", name(new[] { 3, 6, 10 }));
            Assert.Equal("Csus4", name(new[] { 5, 7 }));
            // A fifth alone is a power chord, named 5.
            Assert.Equal("C5", name(new[] { 7 }));
            Assert.Equal("C6/9", name(new[] { 2, 4, 7, 9 }));
            // A 13th is a major sixth above the octave; a #11 is named as an added note.
            Assert.Equal("C13", name(new[] { 2, 4, 5, 7, 9, 10 }));
            Assert.Equal("C9addF#", name(new[] { 2, 4, 6, 7, 10 }));
            Assert.Equal("Cmaj13", name(new[] { 2, 4, 5, 7, 9, 11 }));
            // An added note that is the slash bass is left to the "/X".
            Assert.Equal("Cadd2", name(new[] { 2, 4, 7 }));
            // Root 3 plus interval 2 is note 5, D, which is the bass given here, so the add2 is
            // dropped.
            Assert.Equal("C", cd.nameChordFromIntervals(3, new List<int> { 2, 4, 7 }, 5));
            // No intervals give no name.
            Assert.Null(name(new int[0]));
            cd.Dispose();

            // The formula table is searched by the same interval lists.
            Assert.Equal("dim7", ChordFormula.LookupByIntervals(new List<int> { 3, 6, 9 }).Suffix);
            Assert.Equal("m7b5", ChordFormula.LookupByIntervals(new List<int> { 3, 6, 10 }).Suffix);
            // Inverting by none, or by every note, is root position.
            int movement;
            // Intervals 4 and 7 plus the root make a three-note chord, so shifting by 0 or by all
            // 3 notes leaves the intervals as they were, with no movement for 0.
            Assert.Equal(new[] { 4, 7 }, Util.InvertIntervals(new List<int> { 4, 7 }, 0, out movement));
            Assert.Equal(0, movement);
            Assert.Equal(new[] { 4, 7 }, Util.InvertIntervals(new List<int> { 4, 7 }, 3, out movement));
        }

        static string Spelled(string root, string pattern)
        {
            Scale scale = new Scale(root, Pattern.GetByName(pattern));
            KeySignature sig = scale.GetKeySignature();
            // Every entry of Nums but the last is named, and the key signature's notes become
            // letters counted from A.
            string names = string.Join(" ", Enumerable.Range(0, scale.Nums.Length - 1).Select(scale.GetNoteName));
            return names + " | " + sig.accidental + " " + string.Concat(sig.notes.Select(n => (char)('A' + n)));
        }

        [Fact]
        public void ScalesAreSpelledWithOneLetterEachAndTheirKeySignature()
        {
            // G major has one sharp, F; F major has one flat, B.
            Assert.Equal("G A B C D E F# | # F", Spelled("G", "major"));
            Assert.Equal("F G A Bb C D E | b B", Spelled("F", "major"));
            // F# major has six sharps, so E is written E#.
            Assert.Equal("F# G# A# B C# D# E# | # FCGDAE", Spelled("F#", "major"));
            Assert.Equal("C# D# E F# G# A B# | # FCGDB", Spelled("C#", "harmonic minor"));
            Assert.Equal("Fb Ab B Eb | b AF", Spelled("E", "major 7th arpeggio"));
            // D# harmonic minor comes back spelled from Eb, with each letter used once.
            Assert.Equal("Eb F Gb Ab Bb Cb D | b BEAGC", Spelled("D#", "harmonic minor"));

            Scale cMajor = new Scale("C", Pattern.patMajor);
            // Chords stop once their names reach the length asked for.
            Assert.Equal(new[] { "C", "F", "G", "Dm" }, cMajor.FindChords(5).Select(c => c.Name));
        }

        [Fact]
        public void TuningsAreCheckedAndStandardOnesReused()
        {
            Assert.Equal("The tuning is blank.", Assert.Throws<Exception>(() => Tuning.GetOrCreate("")).Message);
            Assert.Equal("You can't use 'X' in a tuning.", Assert.Throws<Exception>(() => Tuning.GetOrCreate("EADGBX")).Message);
            // Thirteen letters go past the 12-note limit.
            Assert.Equal("A tuning can't be more than 12 notes.", Assert.Throws<Exception>(() => Tuning.GetOrCreate("EADGBEADGBEAD")).Message);
            // The capital B keeps "eadgBe" equal to the standard tuning, and the same object is
            // returned.
            Assert.Same(Tuning.StandardTunings[0], Tuning.GetOrCreate("eadgBe"));
            // A small b is a flat.
            Assert.Equal("EADGbE", Tuning.GetOrCreate("eadgbe").NoteString);
            // Flats written as Eb, Ab and so on find the standard tuning at index 9.
            Assert.Same(Tuning.StandardTunings[9], Tuning.GetOrCreate("EbAbDbGbBbEb"));

            // Octaves go up whenever a string is not higher than the one below it.
            Assert.Equal(new[] { 3, 4, 4, 4, 5, 5 }, Tuning.StandardTunings[0].Octaves);
            Tuning custom = Tuning.GetOrCreate("CGCGCE");
            // A tuning made from typed notes is named by its note string; its C, G, C, G, C, E
            // reaches octave 4 at the second C and octave 5 at the third.
            Assert.Equal("CGCGCE", custom.Name);
            Assert.Equal(new[] { 3, 3, 4, 4, 5, 5 }, custom.Octaves);
        }

        [Fact]
        public void TheFretboardMarksEachScaleNoteByItsDegree()
        {
            // 22 frets in standard tuning; string 0 is an open E.
            FretBoard fb = new FretBoard(22, Tuning.StandardTunings[0]);
            fb.scalerate("C", Pattern.patMajor);
            // Open E is the third note of C major, index 2. Fret 2 gives F#, which is outside the
            // scale, and fret 8 reaches C, index 0.
            Assert.Equal(2, fb.GetNoteIndex(0, 0));
            Assert.Equal(-1, fb.GetNoteIndex(0, 2));
            Assert.Equal(0, fb.GetNoteIndex(0, 8));
            Assert.Equal("C", fb.GetNoteName(0, 8));
            Assert.Null(fb.GetNoteName(0, 2));
            Assert.Equal(-1, fb.GetNoteNum(0, 2));
            string[] rows = fb.ToString().Split('\n');
            // Each fret is a cell after a bar, with - for a note outside the scale; row 4 is an A
            // string.
            Assert.StartsWith("E: |E  |F  |-  |G  |", rows[0]);
            Assert.StartsWith("A: |A  |-  |B  |C  |", rows[4]);

            // Scalerated again, frets the new scale leaves out are empty.
            fb.scalerate("C", Pattern.patPentMaj);
            // Pentatonic major leaves out F, so fret 1 of the E string, marked before, is now -1.
            Assert.Equal(-1, fb.GetNoteIndex(0, 1));
        }

        [Fact]
        public void PatternsAreStepsFromTheRootAndKnownOnesAreReused()
        {
            // Steps 2212221 add up to 2, 4, 5, 7, 9, 11 and 12, and the 12 wraps to 0, the root.
            Assert.Equal(new[] { 2, 4, 5, 7, 9, 11, 0 }, Pattern.patMajor.Intervals);
            // Steps already known return the stored pattern, and the given name is ignored.
            Assert.Same(Pattern.patMajor, Pattern.GetOrCreate("2212221", "anything"));
            Pattern made = Pattern.GetOrCreate("3333", "zz diminished seventh");
            // A new pattern joins StandardPatterns and can then be found by its name.
            Assert.Contains(made, Pattern.StandardPatterns);
            Assert.Same(made, Pattern.GetByName("zz diminished seventh"));
            // An unknown name throws IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => Pattern.GetByName("no such scale"));
        }

        [Fact]
        public void HistoryDropsTheFutureOnAddAndTheOldestAtCapacity()
        {
            History<string> history = new History<string>(3);
            foreach (string s in new[] { "a", "b", "c", "d" })
                history.Add(s);
            // With capacity 3, adding d pushes out a.
            Assert.Equal(new[] { "b", "c", "d" }, history);
            Assert.Equal("c", history.Back());
            // Going back leaves d as the future.
            Assert.Equal(new[] { "d" }, history.Future);
            history.Add("e");
            // Adding e drops the future d rather than pushing out b.
            Assert.Equal(new[] { "b", "c", "e" }, history);
            Assert.False(history.CanGoForward);
            // Past lists the older entries, newest first.
            Assert.Equal(new[] { "c", "b" }, history.Past);
            Assert.Equal("c", history.Back());
            Assert.Equal("b", history.Back());
            // At the oldest entry, Back returns it again.
            Assert.Equal("b", history.Back());
            Assert.False(history.CanGoBack);
        }

        [Fact]
        public void AViewThatFitsStaysOnThePageAndOneThatDoesNotGoesToTheNext()
        {
            ScaleratorControl sc = Ui.Show(new ScaleratorControl());
            // Scalerating gives the views something to print.
            Ui.Find<Button>(sc, "buttonScalerate").PerformClick();
            FretboardControl fbc = Ui.Find<FretboardControl>(sc, "fretboardControl");
            TabControl tab = Ui.Find<TabControl>(sc, "tabControl");
            NotationControl notation = Ui.Find<NotationControl>(sc, "notationControl");
            ScalePrinter doc = new ScalePrinter(fbc, tab, notation, "C major");
            System.Drawing.Rectangle r = System.Drawing.Rectangle.Empty;
            // The margins of the last printed page are kept for the measuring below.
            doc.PrintPage += (sender, e) => r = e.MarginBounds;
            Assert.Equal(1, Pages(doc));
            // room is the margin height left after the fretboard, measured at the margin width,
            // and after the tab control.
            int room = r.Bottom - r.Top - (int)Ui.Raise(fbc, "ComputeHeight", r.Width) - tab.Height;

            notation.Height = room;
            // A notation view exactly room high still fits on page one; one pixel more sends it to
            // a second page.
            Assert.Equal(1, Pages(doc));
            notation.Height = room + 1;
            Assert.Equal(2, Pages(doc));
            Ui.Close(sc);
        }

        static int Pages(System.Drawing.Printing.PrintDocument doc)
        {
            System.Drawing.Printing.PreviewPrintController preview = new System.Drawing.Printing.PreviewPrintController();
            doc.PrintController = preview;
            doc.Print();
            // The preview controller keeps one entry per page, so the array's length is the page
            // count.
            return preview.GetPreviewPageInfo().Length;
        }
    }
}
