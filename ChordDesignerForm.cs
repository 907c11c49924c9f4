/*
 * Lets the user design a chord on a fretboard control, names it, plays it over MIDI and prints it.
 * When the fretboard raises NewChord, the fingering becomes pitch classes and intervals above the
 * first played string. nameChordFromIntervals names the root position and each inversion; the
 * names are sorted by getChordLength, overly long ones are dropped, and the rest are shown as
 * links whose click raises ChordClicked. The combo box and text box only stage a tuning, which
 * reaches the fretboard through the Update button or EditChord. The names and fingeredFrets fields
 * keep the last chord for the link handler and for DesignerPrinter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Drawing;

namespace Quaveza
{
    public class ChordDesignerForm : UserControl
    {
        // interval constants
        private const int m2 = 1;
        /// <summary>
        /// Semitone distances above the root. Some names share a value (aug4 and dim5 are 6, m6 and
        /// aug5 are 8, maj6 and dim7 are 9), so removing one from an interval list also removes the
        /// other.
        /// </summary>
        private const int maj2 = 2;
        private const int m3 = 3;
        private const int maj3 = 4;
        private const int p4 = 5;
        private const int aug4 = 6;
        private const int p5 = 7;
        private const int m6 = 8;
        private const int maj6 = 9;
        private const int m7 = 10;
        private const int dim7 = 9;
        private const int maj7 = 11;
        private const int dim5 = 6;
        private const int aug5 = 8;

        /// <summary>
        /// Indexed by interval minus one, so only intervals 1 to 11 are valid; for example 10 gives
        /// "b7" and 8 gives "#5".
        /// </summary>
        private static string[] IntervalNames = new string[]
            {  "b2", "2", "b3", "3", "4", "b5", "5", "#5", "6", "b7", "7"};


        // Describes a ChordClickedDelegate
        public delegate void ChordClickedDelegate(string chordName, Tuning tuning, List<int> fingeredFrets);
        private System.ComponentModel.IContainer components;
        DesignerFretboardControl fbControl;
        private TextBox textBoxTuning;
        private Label labelHowIsTuned;
        private ComboBox comboBoxTuning;
        private Label labelCustomize;
        private Button buttonClearAll;
        private Button buttonOpenAll;
        private Button buttonUpdateTuning;
        private GroupBox groupBoxTuning;
        private Label labelPossibleNames;
        private RichTextBoxEx richTextBoxResults;
        private Button buttonListen;
        private Panel panelButtons;

        // called when the user clicks on a chord name.
        // Subscribe to this event to do something when this happens.
        ChordClickedDelegate chordClicked;        

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The tuning group box and the button panel share one Layout handler. The Update button
        /// starts disabled. The fretboard starts with six -1 frets, meaning every string is
        /// unplayed.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChordDesignerForm));
            this.textBoxTuning = new System.Windows.Forms.TextBox();
            this.labelHowIsTuned = new System.Windows.Forms.Label();
            this.comboBoxTuning = new System.Windows.Forms.ComboBox();
            this.labelCustomize = new System.Windows.Forms.Label();
            this.buttonClearAll = new System.Windows.Forms.Button();
            this.buttonOpenAll = new System.Windows.Forms.Button();
            this.buttonUpdateTuning = new System.Windows.Forms.Button();
            this.groupBoxTuning = new System.Windows.Forms.GroupBox();
            this.labelPossibleNames = new System.Windows.Forms.Label();
            this.richTextBoxResults = new RichTextBoxEx();
            this.buttonListen = new System.Windows.Forms.Button();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.fbControl = new DesignerFretboardControl();
            this.groupBoxTuning.SuspendLayout();
            this.panelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxTuning
            // 
            this.textBoxTuning.Location = new System.Drawing.Point(445, 19);
            this.textBoxTuning.MaxLength = 20;
            this.textBoxTuning.Name = "textBoxTuning";
            this.textBoxTuning.Size = new System.Drawing.Size(100, 20);
            this.textBoxTuning.TabIndex = 1;
            this.textBoxTuning.Text = "EADGBE";
            this.textBoxTuning.TextChanged += new System.EventHandler(this.textBoxTuning_TextChanged);
            this.textBoxTuning.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxTuning_KeyPress);
            // 
            // labelHowIsTuned
            // 
            this.labelHowIsTuned.Location = new System.Drawing.Point(29, 19);
            this.labelHowIsTuned.Name = "labelHowIsTuned";
            this.labelHowIsTuned.Size = new System.Drawing.Size(160, 23);
            this.labelHowIsTuned.TabIndex = 1;
            this.labelHowIsTuned.Text = "How is your instrument tuned?";
            // 
            // comboBoxTuning
            // 
            this.comboBoxTuning.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTuning.Location = new System.Drawing.Point(195, 16);
            this.comboBoxTuning.Name = "comboBoxTuning";
            this.comboBoxTuning.Size = new System.Drawing.Size(144, 21);
            this.comboBoxTuning.TabIndex = 0;
            this.comboBoxTuning.SelectedIndexChanged += new System.EventHandler(this.comboBoxTuning_SelectedIndexChanged);
            // 
            // labelCustomize
            // 
            this.labelCustomize.Location = new System.Drawing.Point(359, 19);
            this.labelCustomize.Name = "labelCustomize";
            this.labelCustomize.Size = new System.Drawing.Size(80, 23);
            this.labelCustomize.TabIndex = 3;
            this.labelCustomize.Text = "or customize:";
            // 
            // buttonClearAll
            // 
            this.buttonClearAll.AutoSize = true;
            this.buttonClearAll.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonClearAll.Location = new System.Drawing.Point(39, 6);
            this.buttonClearAll.Name = "buttonClearAll";
            this.buttonClearAll.Size = new System.Drawing.Size(107, 23);
            this.buttonClearAll.TabIndex = 0;
            this.buttonClearAll.Text = "All strings &unplayed";
            this.buttonClearAll.UseVisualStyleBackColor = true;
            this.buttonClearAll.Click += new System.EventHandler(this.buttonClearAll_Click);
            // 
            // buttonOpenAll
            // 
            this.buttonOpenAll.AutoSize = true;
            this.buttonOpenAll.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonOpenAll.Location = new System.Drawing.Point(298, 6);
            this.buttonOpenAll.Name = "buttonOpenAll";
            this.buttonOpenAll.Size = new System.Drawing.Size(85, 23);
            this.buttonOpenAll.TabIndex = 1;
            this.buttonOpenAll.Text = "All stings &open";
            this.buttonOpenAll.UseVisualStyleBackColor = true;
            this.buttonOpenAll.Click += new System.EventHandler(this.buttonOpenAll_Click);
            // 
            // buttonUpdateTuning
            // 
            this.buttonUpdateTuning.AutoSize = true;
            this.buttonUpdateTuning.Enabled = false;
            this.buttonUpdateTuning.Location = new System.Drawing.Point(569, 17);
            this.buttonUpdateTuning.Name = "buttonUpdateTuning";
            this.buttonUpdateTuning.Size = new System.Drawing.Size(77, 23);
            this.buttonUpdateTuning.TabIndex = 2;
            this.buttonUpdateTuning.Text = "&Update";
            this.buttonUpdateTuning.UseVisualStyleBackColor = true;
            this.buttonUpdateTuning.Click += new System.EventHandler(this.buttonUpdateTuning_Click);
            // 
            // groupBoxTuning
            // 
            this.groupBoxTuning.Controls.Add(this.labelHowIsTuned);
            this.groupBoxTuning.Controls.Add(this.comboBoxTuning);
            this.groupBoxTuning.Controls.Add(this.labelCustomize);
            this.groupBoxTuning.Controls.Add(this.textBoxTuning);
            this.groupBoxTuning.Controls.Add(this.buttonUpdateTuning);
            this.groupBoxTuning.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxTuning.Location = new System.Drawing.Point(0, 0);
            this.groupBoxTuning.Name = "groupBoxTuning";
            this.groupBoxTuning.Padding = new System.Windows.Forms.Padding(2, 3, 3, 3);
            this.groupBoxTuning.Size = new System.Drawing.Size(678, 60);
            this.groupBoxTuning.TabIndex = 33;
            this.groupBoxTuning.TabStop = false;
            this.groupBoxTuning.Layout += new System.Windows.Forms.LayoutEventHandler(this.groupBoxTuning_Layout);
            // 
            // labelPossibleNames
            // 
            this.labelPossibleNames.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPossibleNames.AutoSize = true;
            this.labelPossibleNames.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.labelPossibleNames.Location = new System.Drawing.Point(10, 383);
            this.labelPossibleNames.Name = "labelPossibleNames";
            this.labelPossibleNames.Size = new System.Drawing.Size(594, 20);
            this.labelPossibleNames.TabIndex = 34;
            this.labelPossibleNames.Text = "Click on a chord name below to see more ways to play the chord in the Chorderator" +
                ".";
            this.labelPossibleNames.Visible = false;
            // 
            // richTextBoxResults
            // 
            this.richTextBoxResults.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.richTextBoxResults.BackColor = System.Drawing.SystemColors.Window;
            this.richTextBoxResults.Cursor = System.Windows.Forms.Cursors.Default;
            this.richTextBoxResults.DetectUrls = false;
            this.richTextBoxResults.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.richTextBoxResults.Location = new System.Drawing.Point(14, 406);
            this.richTextBoxResults.Name = "richTextBoxResults";
            this.richTextBoxResults.ReadOnly = true;
            this.richTextBoxResults.Size = new System.Drawing.Size(651, 54);
            this.richTextBoxResults.TabIndex = 35;
            this.richTextBoxResults.Text = "Use the fretboard above to design your chord. Chord names will appear here.";
            this.richTextBoxResults.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.richTextBoxResults_LinkClicked);
            // 
            // buttonListen
            // 
            this.buttonListen.Image = ((System.Drawing.Image)(resources.GetObject("buttonListen.Image")));
            this.buttonListen.Location = new System.Drawing.Point(525, 6);
            this.buttonListen.Name = "buttonListen";
            this.buttonListen.Size = new System.Drawing.Size(75, 23);
            this.buttonListen.TabIndex = 2;
            this.buttonListen.Text = "&Listen";
            this.buttonListen.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonListen.UseVisualStyleBackColor = true;
            this.buttonListen.Click += new System.EventHandler(this.buttonListen_Click);
            // 
            // panelButtons
            // 
            this.panelButtons.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.panelButtons.Controls.Add(this.buttonClearAll);
            this.panelButtons.Controls.Add(this.buttonOpenAll);
            this.panelButtons.Controls.Add(this.buttonListen);
            this.panelButtons.Location = new System.Drawing.Point(3, 66);
            this.panelButtons.Margin = new System.Windows.Forms.Padding(0);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.panelButtons.Size = new System.Drawing.Size(672, 32);
            this.panelButtons.TabIndex = 37;
            this.panelButtons.Layout += new System.Windows.Forms.LayoutEventHandler(this.groupBoxTuning_Layout);
            // 
            // fbControl
            // 
            this.fbControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.fbControl.FingeredFrets = new int[] {
        -1,
        -1,
        -1,
        -1,
        -1,
        -1};
            this.fbControl.Lefty = false;
            this.fbControl.Location = new System.Drawing.Point(14, 104);
            this.fbControl.Name = "fbControl";
            this.fbControl.Size = new System.Drawing.Size(651, 268);
            this.fbControl.TabIndex = 0;
            // 
            // ChordDesignerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelButtons);
            this.Controls.Add(this.richTextBoxResults);
            this.Controls.Add(this.labelPossibleNames);
            this.Controls.Add(this.groupBoxTuning);
            this.Controls.Add(this.fbControl);
            this.Name = "ChordDesignerForm";
            this.Size = new System.Drawing.Size(678, 472);
            this.groupBoxTuning.ResumeLayout(false);
            this.groupBoxTuning.PerformLayout();
            this.panelButtons.ResumeLayout(false);
            this.panelButtons.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        // Subscribe to this event to do something when the user clicks a chord name in the
        // Chord Designer
        public event ChordClickedDelegate ChordClicked
        {
            add
            {
                // The private delegate stores the subscribers; the link handler copies it before
                // invoking.
                chordClicked += value;
            }
            remove
            {
                chordClicked -= value;
            }
        }

        // initializes the GUI
        public ChordDesignerForm()
        {
            // The controls must exist before the tuning list is bound. Setting SelectedIndex here
            // does not overwrite the text box, because the combo handler only acts while the combo
            // has focus.
            InitializeComponent();

            //  Add the available tunings to the drop-down menu
            comboBoxTuning.DataSource = Tuning.StandardTunings;

            // Select the default tuning - i.e. standard
            comboBoxTuning.SelectedIndex = 0;
            textBoxTuning.Text = Tuning.StandardTunings[0].NoteString;

            fbControl.NewChord += new DesignerFretboardControl.NewChordDel(fbControl_NewChord);

            // Without any MIDI output device the Listen button is hidden, so buttonListen_Click
            // never runs.
            if (SimpleMidiLib.MidiPlayer.GetNumOutputDevices() < 1)
            {
                this.buttonListen.Visible = false;
            }
        }

        // Put true to make this suitable for left-handers.
        bool lefty;
        public bool Lefty
        {
            get
            {
                return lefty;
            }
            set
            {
                // The new value is passed to the fretboard only when it actually changes.
                if(value != lefty)
                {
                    lefty = value;
                    fbControl.Lefty = lefty;
                }
            }
        }
        // Process an update to the Chord Designer
        private void fbControl_NewChord(int []fingeredFrets)
        {
            // Names are spelled with flats. The names and a copy of the fingering are kept so the
            // link handler and the print methods can use them later.
            names = nameChord(
                new List<int>(fingeredFrets),
                fbControl.Tuning,                
                Accidental.Flat);
            this.fingeredFrets = new List<int>(fingeredFrets);
            
            
            if (names != null && names.Length > 0)
            {
                labelPossibleNames.Visible = true;
                richTextBoxResults.Clear();
                richTextBoxResults.ClearToolTips();
                // Each name becomes a link with its own tooltip, and names after the first are
                // preceded by a comma and two spaces.
                string sep = "";
                foreach (string name in names)
                {
                    richTextBoxResults.AppendText(sep);
                    richTextBoxResults.AppendTextLinkToolTip(
                        name,
                        string.Format("Click for more ways to play {0}", name),
                        null,
                        null,
                        12);
                    sep = ",  ";
                }
                richTextBoxResults.AppendText(" \n");
            }
            else
            {
                // With no nameable chord, the prompt text replaces the old links.
                richTextBoxResults.Text = "Use the fretboard above to design your chord. Chord names will appear here.";
            }
        }

        // returns a negative number if s1 < s2, 0 if equal, a positive number if s1 > s2.
        // for use in the Comparison<string> delegate
        private static int compareLength(string s1, string s2)
        {
            // Shorter names sort first, so result[0] in nameChord is the shortest name.
            return getChordLength(s1) - getChordLength(s2);
        }


        // Names the chord.  The result will consist of several core chord names that will be
        // returned in an array.  The length (see the getChordLength method) of any name will not exceed
        // twice the length (see the getChordLength method) of the shortest one.
        // Example: X X 5 4 5 5 returns m11, m7add11/D
        private string[] nameChord(List<int> frets, Tuning tuning, Accidental sharpFlat)
        {
            // A null tuning or fingering falls back to the defaults below, so the method always
            // has data to name.
            if (tuning == null)
                tuning = new Tuning("Guitar standard", "EADGBE");

            if (frets == null)
                frets = new List<int>(new int[] { -1, 3, 2, 0, 1, 0 });

            int[] nums = tuning.NoteNums;
            List<int> notes = new List<int>();
            

            for (int i = 0; i < frets.Count; i++)
                if (frets[i] != -1)
                {
                    // This yields each played string's pitch class, and -1 strings are skipped.
                    // frets is indexed alongside the tuning's NoteNums, so it must not have more
                    // entries than the tuning has strings.
                    notes.Add((nums[i] + frets[i]) % 12);
                }


            if (notes.Count == 0)
                return new string[0];

            // The first played string in fret order is the root for the root-position name.
            int rootNum = notes[0];
            List<int> intervals = new List<int>();
            for (int i = 1; i < notes.Count; i++)
            {
                int num = notes[i] % 12;
                if (num != rootNum)
                {
                    // This gives the distance above the root in semitones; for example, root 2 and
                    // note 0 give (0+12-2)%12 = 10. Repeats of the root and duplicate intervals
                    // are dropped.
                    int interval = (num + 12 - rootNum) % 12;
                    if (interval != 0 && intervals.IndexOf(interval) == -1)
                    {
                        intervals.Add(interval);
                    }
                }
            }

            intervals.Sort();
            List<string> result = new List<string>();
            // The root-position name passes -1 as the slash note, so no interval is skipped when
            // building add tones.
            string newResult = nameChordFromIntervals(rootNum, intervals, -1);
            if (newResult != null)
                result.Add(newResult);

            int bassNum = 0;
            // Each inversion takes its root from rootNum plus bassNum mod 12. The original root is
            // passed as the slash note so it is not listed as an add tone, and it is appended
            // after '/'.
            for (int i = 1; i <= intervals.Count; i++)
            {
                List<int> invertedIntervals = Util.InvertIntervals(intervals, i, out bassNum);
                newResult = nameChordFromIntervals((rootNum + bassNum) % 12, invertedIntervals, rootNum);
                if (newResult != null)
                    result.Add(newResult + '/' + Util.NoteNumToName(rootNum));
            }


            result.Sort(compareLength);

            if (result.Count > 0)
            {
                // This is the shortest name's length; any name longer than twice it is removed.
                // For example, "Cmaj7" counts 3, so names longer than 6 go.
                int max = getChordLength(result[0]);

                for (int i = 0; i < result.Count; i++)
                {
                    if (getChordLength(result[i]) > max * 2)
                    {
                        // The i-- keeps the loop on the element that moved into the removed slot.
                        result.RemoveAt(i--);
                    }
                }
            }
            return result.ToArray();

        }

        // gets the length of a chord name.   
        // The length is simply the # of characters in the string.
        // but '#' and 'b' are ignored.
        // 'j' after 'a' counts as minus one.
        // '/' counts for two characters.
        private static int getChordLength(string chordName)
        {
            // For example, "Am7/C" counts A, m and 7 as 3, the slash as 2 and C as 1, for a total
            // of 6. "maj" counts only 1, because m and a add 2 and the j takes one away.
            char prevChar = '\0';
            int count = 0;
            foreach (char ch in chordName)
            {
                if (ch == 'j' && prevChar == 'a')
                    count--;
                else if (ch == '/')
                    count += 2;
                else if (ch != '#' && ch != 'b')
                    count++;
                prevChar = ch;
            }
            return count;
        }

        // gets the string name for an interval.  For example, "b7" = 10, "5" = 7, etc
        private static string IntervalToName(int interval)
        {
            // An interval of 0 or 12 would index outside the array; callers pass only the non-zero
            // results of a mod 12.
            return IntervalNames[interval-1];
        }

        // Names the chord given the root and intervals.
        // e.g. Root = 0 (C), intervals = 4,7, slashNoteNum = -1 returns "C" 
        public string nameChordFromIntervals(int rootNum, List<int> intervalsIn, int slashNoteNum)
        {
            // A lone perfect fifth is a power chord; for example, root 0 gives "C5". An empty list
            // yields null.
            if (intervalsIn.Count == 1 && intervalsIn[0] == p5)
            {
                return Util.NoteNumToName(rootNum) + "5";
            }
            else if (intervalsIn.Count < 1)
            {
                return null;
            }

            // The method works on a copy, so the caller's list is left intact while matched
            // intervals are removed.
            List<int> intervals = new List<int>(intervalsIn);
            string chordName = Util.NoteNumToName(rootNum);
            string alterations = "";
            string lastPart = "";
            bool no3 = false;

            // The third and fifth are classified first: a major third, then a minor third, sus4,
            // sus2, or a fifth alone (no3). Intervals with none of these give null. Each matched
            // interval is removed so it is not reported again as an add tone.
            if (intervals.Remove(maj3))
            {
                if (!intervals.Remove(p5))
                {
                    if (intervals.Remove(aug5))
                    {
                        chordName += "aug";
                    }
                    else if (intervals.Remove(dim5))
                    {
                        alterations += "b5";
                    }
                    else
                    {
                        alterations += "no5";
                    }
                }
            }
            else if (intervals.Remove(m3))
            {
                if (intervals.Remove(p5))
                {
                    chordName += 'm';
                }
                else if (intervals.Remove(dim5))
                {
                    chordName += "dim";
                }
                else if (intervals.Remove(aug5))
                {
                    chordName += 'm';
                    alterations += "#5";
                }
                else
                {
                    chordName += 'm';
                    alterations += "no5";
                }
            }
            else if (intervals.Remove(p4))
            {
                alterations += "sus4";
                if (!intervals.Remove(p5))
                {
                    alterations += "no5";
                }
            }
            else if (intervals.Remove(maj2))
            {
                alterations += "sus2";
                if (!intervals.Remove(p5))
                {
                    alterations += "no5";
                }
            }
            else if (intervals.Remove(p5))
            {
                no3 = true;
            }
            else
            {
                return null;
            }

            // A minor seventh gives "7", and a dim triad is respelled. For example, root 0 with
            // intervals 3, 6, 10 becomes "Cdim", then "Cm" plus "7" plus "b5", giving "Cm7b5".
            if (intervals.Remove(m7))
            {
                lastPart = "7";
                if (chordName.IndexOf("dim") != -1)
                {
                    if (alterations.IndexOf("b5") == -1)
                        alterations += "b5";

                    chordName = chordName.Replace("dim", "m");
                }

                // Each later extension overwrites lastPart, so the highest one present wins.
                if (intervals.Remove(maj2))
                    lastPart = "9";

                if (intervals.Remove(p4))
                    lastPart = "11";

                if (intervals.Remove(maj6))
                    lastPart = "13";

            }
            else if (intervals.Remove(maj7))
            {
                // After a minor third the chord name ends in 'm', so "Maj7" is capitalized;
                // otherwise it is "maj7". The 9, 11 and 13 checks below overwrite each other, so
                // the highest one present wins.
                if (chordName[chordName.Length - 1] == 'm')
                    lastPart = "Maj7";
                else
                    lastPart = "maj7";
                if (chordName.IndexOf("dim") != -1)
                {
                    if (alterations.IndexOf("b5") == -1)
                        alterations += "b5";

                    chordName = chordName.Replace("dim", "m");
                }

                if (intervals.Remove(maj2))
                    lastPart = "maj9";

                if (intervals.Remove(p4))
                    lastPart = "maj11";

                if (intervals.Remove(maj6))
                    lastPart = "maj13";
            }
            else if (intervals.Remove(maj6))
            {

                // Because dim7 equals maj6, a dim triad with a 9-semitone interval reads as
                // "dim7"; for example, intervals 3, 6, 9 give "Cdim7". Any other triad gives "6".
                if (chordName.IndexOf("dim") != -1)
                    lastPart = "7";
                else
                    lastPart = "6";
            }

            // Whatever is left becomes an add tone, except the note matching slashNoteNum. A
            // one-character interval name is written as is; otherwise the note's name is used, as
            // in "addEb".
            for (int i = 0; i < intervals.Count; i++)
            {
                int interval = intervals[i];

                if ((interval + rootNum) % 12 != slashNoteNum)
                {
                    string intervalName = IntervalToName(interval);
                    if (intervalName.Length == 1)
                        alterations = alterations + "add" + intervalName;
                    else
                        alterations = alterations + "add" + Util.NoteNumToName(interval + rootNum);
                }

            }
            // With a fifth but no third, an existing seventh or extension gets "no3" (intervals 7
            // and 10 give "C7no3"); otherwise the suffix is "5".
            if (no3)
            {
                if (lastPart != null && lastPart != "")
                {

                    alterations += "no3";
                }
                else
                   lastPart = "5";
            }
               


            string result = chordName + lastPart + alterations;
            // For example, intervals 2, 4, 7, 9 become "C6" plus "add2", which is rewritten as
            // "C6/9".
            result = result.Replace("6add2", "6/9");
            return result;
        }

        // Lay the controls out in a way that works for either the
        // upper row or the lower row of buttons.
        private void groupBoxTuning_Layout(object sender, LayoutEventArgs e)
        {
            // This runs in two passes. The first pass wraps controls into rows at the client width
            // and records each row's total width and control count. The second pass places the
            // controls using those totals.
            Control panel = (Control)sender;

            bool doCenter = panel == panelButtons;

            // figure out how many rows we'll need
            int vspace = 0;
            int x = panel.Padding.Left;
            int y = vspace;
            int hpad = x;
            int rowHeight = 0;
            Size sz = panel.ClientSize;

            List<int> rowWidths = new List<int>();  // width of row
            List<int> rowCounts = new List<int>();  // number of controls in row
            rowWidths.Add(0);
            rowCounts.Add(0);
            int row = 0;

            // Each control is followed by hpad, which starts as the panel's left padding.
            foreach (Control c in panel.Controls)
            {
                // The check x > hpad lets a row wrap only after its first control, so a control
                // too wide to fit still gets a row.
                if (x + c.Width + hpad > sz.Width && x > hpad)
                {
                    // wrap to the next line
                    y += rowHeight + vspace;
                    rowHeight = 0;
                    x = hpad;
                    rowWidths.Add(0);
                    rowCounts.Add(0);
                    row++;
                }
                rowHeight = Math.Max(rowHeight, c.Height);
                x += c.Width + hpad;
                rowWidths[row] += c.Width;
                rowCounts[row] ++;


            }

            int cHeight = y + rowHeight;
            int cWidth = x;



            // For the group box, the whole measured block is centred in the client area. cWidth
            // includes a trailing hpad gap.
            int xBase = sz.Width / 2 - cWidth / 2;
            int yBase = sz.Height / 2 - cHeight / 2;

            row = 0;
            if (doCenter)
            {
                // For the button panel, each row's spare width is split into equal gaps. For
                // example, a 672-pixel panel holding buttons 107, 85 and 75 wide gets gaps of
                // (672-267)/4 = 101.
                hpad = (panel.Width - rowWidths[row]) / (rowCounts[row]+1);
                xBase = 0;
            }
            y = vspace;
            x = hpad;

            foreach (Control c in panel.Controls)
            {
                // This uses the same wrap test as the measuring pass, so row numbers line up with
                // rowWidths and rowCounts.
                if (x + c.Width + hpad > sz.Width && x > hpad)
                {
                    // wrap to the next line
                    y += rowHeight + vspace;
                    rowHeight = 0;
                    row ++;
                    if (doCenter)
                    {
                        hpad = (panel.Width - rowWidths[row]) / (rowCounts[row]+1);
                        xBase = 0;
                    }
                    x = hpad;
                }
                c.Left = x + xBase;
                c.Top = y + yBase;
                rowHeight = Math.Max(rowHeight, c.Height);
                x += c.Width + hpad;
            }

        }

        // process a combo selection event
        private void comboBoxTuning_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This acts only on a user's selection; programmatic changes to SelectedIndex are
            // ignored. The last standard tuning entry means a custom tuning, so the text box takes
            // focus instead of being overwritten.
            if (comboBoxTuning.Focused)
            {
                if (comboBoxTuning.SelectedIndex == Tuning.StandardTunings.Length-1)
                {
                    textBoxTuning.SelectAll();
                    textBoxTuning.Focus();
                }
                else
                {
                    textBoxTuning.Text = ((Tuning)comboBoxTuning.SelectedItem).NoteString;
                }
            }

        }
        // process a changed tuning control event
        private void textBoxTuning_TextChanged(object sender, EventArgs e)
        {

            // While the user types, the combo box follows the text. Any text change enables
            // Update, because the fretboard's tuning may now be stale.
            if (textBoxTuning.Focused)
            {
                comboBoxTuning.SelectedIndex = Tuning.NoteStringToIndex(textBoxTuning.Text);
            }

            buttonUpdateTuning.Enabled = true;

        }

        // clear all the fretboard controls
        private void buttonClearAll_Click(object sender, EventArgs e)
        {
            // A value of -1 marks every string as unplayed, and 0 marks every string open.
            fbControl.MarkAll(-1);

        }

        // open all of the fretboard controls
        private void buttonOpenAll_Click(object sender, EventArgs e)
        {
            fbControl.MarkAll(0);
        }



        // process a click in the update tuning button.  This will be the result
        // of a changed tuning.
        private void buttonUpdateTuning_Click(object sender, EventArgs e)
        {
            // A custom entry is parsed from the text box. If parsing throws, the message is shown
            // and the fretboard tuning and Update button are left unchanged.
            Tuning tuning = (Tuning)comboBoxTuning.SelectedItem;
            if (tuning.IsCustom)
                try
                {
                    tuning = Tuning.GetOrCreate(textBoxTuning.Text);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Quaveza Toolbox Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

            fbControl.Tuning = tuning;
            buttonUpdateTuning.Enabled = false;

        }

        // process a click in one of the chord names
        private void richTextBoxResults_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            // Copying the delegate first keeps the null check and the call on the same subscriber
            // list.
            ChordClickedDelegate handler = chordClicked;
            if(handler != null)
            {
                // see if the current fingering is in one location (it is most cases.)
                int left = 50;
                int right = 0;
                foreach (int fret in fingeredFrets)
                {
                    if (fret > 0 && fret < left)
                        left = fret;
                    if (fret > right)
                        right = fret;
                }
                
                if (right - left < 6)
                    handler(e.LinkText, fbControl.Tuning, fingeredFrets);
                else
                    handler(e.LinkText, fbControl.Tuning, null);

            }
        }

        //  process a click in the listen button
        private void buttonListen_Click(object sender, EventArgs e)
        {

            List<byte> notes = new List<byte>();
            Tuning tuning = fbControl.Tuning;
            // Each played string's tuning note plus its fret is turned into a MIDI note using that
            // string's octave. Unplayed strings are skipped.
            for (int i = 0; i < fbControl.Tuning.NoteNums.Length; i++)
                if (fbControl.FingeredFrets[i] != -1)
                {
                    int note = tuning.NoteNums[i] + fbControl.FingeredFrets[i];
                    byte midiNote = SimpleMidiLib.MidiPlayer.GetMidiNote(note, tuning.Octaves[i]);
                    notes.Add(midiNote);
                }

            // The chord sounds for 1500 ms, its notes started 50 ms apart, on the tuning's MIDI
            // program.
            SimpleMidiLib.MidiPlayer.Instance.QueueChord(notes.ToArray(), 1500, 50, tuning.MidiProgram);

        }

        // Displays the input chord fingering in the chord designer
        public void EditChord(ChordLib.Fingering fing, Tuning tuning, int capo)
        {

            // The text box is not focused here, so the combo box is set explicitly. A tuning that
            // is not in the standard list selects the last, custom, entry.
            this.textBoxTuning.Text = tuning.NoteString;
            int index = Array.IndexOf(Tuning.StandardTunings, tuning);
            if (index != -1)
            {
                this.comboBoxTuning.SelectedIndex = index;
            }
            else
            {
                comboBoxTuning.SelectedIndex = Tuning.StandardTunings.Length - 1;
            }

            
            fbControl.Tuning = tuning;
            // Setting the text enabled Update, but the tuning has just been applied directly, so
            // Update is disabled again.
            buttonUpdateTuning.Enabled = false;

            int[] frets = new int[tuning.NoteNums.Length];
            for (int i = 0; i < frets.Length; i++)
                if (fing.IsPlayed(i))
                {
                    // The capo is added, so the fretboard shows absolute fret numbers; unplayed
                    // strings stay -1.
                    frets[i] = fing.GetFretNum(i) + capo;
                }
                else
                {
                    frets[i] = -1;
                }

            fbControl.FingeredFrets = frets;

            

            this.Invalidate();
        }

        private void textBoxTuning_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Pressing Enter in the tuning box acts like clicking Update.
            if (e.KeyChar == '\r')
            {
                this.buttonUpdateTuning.PerformClick();
            }

        }

        /// <summary>
        /// Both fields are null until the fretboard raises its first NewChord.
        /// </summary>
        string[] names;
        List<int> fingeredFrets;
        public void Print()
        {


            // The print dialog configures the document's printer settings. Printing happens only
            // on OK, and both objects are disposed either way.
            DesignerPrinter doc = new DesignerPrinter(fbControl, names);

            PrintDialog dialog = new PrintDialog();
            dialog.Document = doc;
            DialogResult result = dialog.ShowDialog();

            // If the result is OK then print the document.
            if (result == DialogResult.OK)
            {
                doc.Print();
            }
            dialog.Dispose();
            doc.Dispose();
        }

        public void PrintPreview()
        {
            // The preview window opens with this control's Bounds.
            DesignerPrinter doc = new DesignerPrinter(fbControl, names);

            PrintPreviewDialog dialog = new PrintPreviewDialog();
            dialog.Document = doc;
            dialog.Bounds = Bounds;

            dialog.ShowDialog(this);
            dialog.Dispose();
            doc.Dispose();
        }


        /// <summary>
        /// Prints one landscape page from a reference to the live fretboard control and the current
        /// name array, which may be null.
        /// </summary>
        public class DesignerPrinter : PrintDocument
        {
            DesignerFretboardControl fbc;
            string[] names;
            public DesignerPrinter(DesignerFretboardControl fbc, string[] names)
            {
                this.fbc = fbc;
                this.names = names;
                DefaultPageSettings.Landscape = true;
            }

            protected override void OnBeginPrint(PrintEventArgs e)
            {
                base.OnBeginPrint(e);
            }

            protected override void OnPrintPage(PrintPageEventArgs e)
            {
                Graphics gr = e.Graphics;
                Rectangle rect = e.MarginBounds;

                StringFormat titleFormat = new StringFormat();
                titleFormat.LineAlignment = StringAlignment.Center;
                titleFormat.Alignment = StringAlignment.Center;




                // First, print a title
                using (Font titleFont = new Font(FontFamily.GenericSansSerif, 20.0f))
                {
                    string title = "Quaveza Chord Designer";
                    SizeF sz = gr.MeasureString(title, titleFont, rect.Width);
                    // The title rectangle ends at the top of the margin bounds, so the title is
                    // drawn in the top margin.
                    RectangleF titleRect = new RectangleF(rect.Left, rect.Top - sz.Height,
                        rect.Width, sz.Height);
                    gr.DrawString(title, titleFont, SystemBrushes.WindowText, titleRect, titleFormat);

                }

                base.OnPrintPage(e);


                int y = rect.Top;

                // print the fretboard diagram
                int height = fbc.ComputeHeight(rect.Width);
                Rectangle dest = new Rectangle(rect.Left, y, rect.Width, height);
                // The fretboard draws itself into the printer's Graphics at a height worked out
                // for the page width, without its wood background.
                fbc.DoPaint(new PaintEventArgs(gr, dest), dest, false);
                y += height;

                // A null or empty names array prints only the title and the fretboard.
                if (names != null && names.Length >= 1)
                {
                    using (Font labelFont = new Font(FontFamily.GenericSansSerif, 18.0f, FontStyle.Bold))
                    {
                        using (Font descFont = new Font(FontFamily.GenericSansSerif, 14.0f))
                        {
                            string title = "This chord is named:";

                            // measure to find the height and stretches needed for the labelName
                            SizeF sz = gr.MeasureString(title, labelFont, rect.Width);
                            RectangleF labelRect = new RectangleF(rect.Left, y, rect.Width,
                                sz.Height);

                            gr.DrawString(title, labelFont, SystemBrushes.WindowText, labelRect, titleFormat);
                            // Each line advances by 1.5 times its measured height, which leaves a
                            // gap below it.
                            y += (int)(sz.Height * 1.5);
                            foreach (string name in names)
                            {

                                sz = gr.MeasureString(name, descFont, rect.Width);
                                labelRect = new RectangleF(rect.Left, y, rect.Width,
                                    sz.Height);
                                gr.DrawString(name, descFont, SystemBrushes.WindowText, labelRect, titleFormat);

                                y += (int)(sz.Height * 1.5);
                            }
                        }
                    }
                }

                // Everything fits on one page by design, so no further pages are requested.
                e.HasMorePages = false;
                titleFormat.Dispose();

            }

            protected override void OnEndPrint(PrintEventArgs e)
            {
                base.OnEndPrint(e);

            }
        }


    }
}
