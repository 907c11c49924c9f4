/*
 * Builds a scale from a root name and a step pattern: it keeps the pitch classes, chooses sharp or
 * flat spelling, and derives the note names and a KeySignature on first use. The other members
 * read those pitch classes to do four things. They find chords made only of scale notes, name the
 * pattern's commonly played chords, list standard patterns whose steps are a rotation of this one,
 * and group standard patterns by words shared in their names. GetNoteName relies on
 * GetKeySignature to create the name table.
 */
using System;
using System.Collections.Generic;

namespace Quaveza
{
    public class KeySignature
    {
        public char accidental;
        /// <summary>
        /// Letters carrying the accidental, as offsets from 'A' (F is 5), in the order in which
        /// sharps or flats are written.
        /// </summary>
        public int[] notes;
        public KeySignature(char accidental, List<int> notes)
        {
            this.accidental = accidental;
            // Copies the list into a new array.
            this.notes = notes.ToArray();
        }
        public KeySignature(char accidental, int[] notes)
        {
            this.accidental = accidental;
            this.notes = notes;
        }

    }
    public class Scale
    {
        private KeySignature keySignature;

        public int RootNum
        {
            get { return rootNum; }
        }

        public int[] Nums
        {
            get { return nums; }
        }

        public int GetNoteLetterNum(int index)
        {
            string noteName = GetNoteName(index);
            return noteName[0] - 'A';
        }

        /// <summary>
        /// Needs the respelled table that GetKeySignature builds, so it triggers that build when
        /// the table is missing; the modulo keeps any index inside the table.
        /// </summary>
        public string GetNoteName(int index)
        {
            if (noteNames == null)
            {
                GetKeySignature();
            }
            return noteNames[index % noteNames.Length];
        }

        public Pattern pattern;
        private string root;
        private int rootNum;
        private int[] nums;
        /// <summary>
        /// Filled once by GetKeySignature with the chosen spelling, including any E#, B#, Fb or Cb
        /// respelling.
        /// </summary>
        private string[] noteNames;

        /// <summary>
        /// Orders in which sharps and flats enter a key signature; GetKeySignature lists letters in
        /// this order.
        /// </summary>
        char[] keySigOrderSharp = new char[] { 'F', 'C', 'G', 'D', 'A', 'E', 'B' };
        char[] keySigOrderFlat = new char[] { 'B', 'E', 'A', 'D', 'G', 'C', 'F' };
        public char accidental = '#';

        public Direction Dir = Direction.Up;

        public Scale(string root, Pattern pattern)
        {
            this.pattern = pattern;
            this.root = root;
            this.rootNum = Util.NoteNameToNum(root);

            int n = rootNum;
            int steps = pattern.Steps.Length;
            // nums holds the root followed by the running sum of the steps, mod 12, so it has one
            // more entry than there are steps; from C (0) with steps 2212221 it is
            // 0,2,4,5,7,9,11,0.
            nums = new int[steps + 1];
            nums[0] = n;

            int index = 1;
            foreach (char c in pattern.Steps)
            {
                // Each step is a single digit character giving a number of semitones.
                int increment = int.Parse(c.ToString());
                n = (n + increment) % 12;
                nums[index++] = n;
            }



            // Count differences for accidentals
            int sigSharp = 0;
            int sigFlat = 0;
            char prevSharp = (char)0;
            char prevFlat = (char)0;
            // Scores each spelling by summing the letter distance between consecutive notes,
            // counting each gap as at least 1, so repeated or skipped letters cost more. For F
            // major, sharps give F G A A# C D E with gaps 1,1,0→1,2,1,1 = 7, while flats give F G
            // A Bb C D E = 6, so 'b' wins. Ties go to '#'.
            for (int i = 0; i < steps; i++)
            {
                char curSharp = Util.NoteNumToName(nums[i], '#')[0];
                char curFlat = Util.NoteNumToName(nums[i], 'b')[0];
                if (i > 0)
                {
                    sigSharp += Math.Max(Math.Abs(curSharp - prevSharp), 1);
                    sigFlat += Math.Max(Math.Abs(curFlat - prevFlat), 1);
                }
                prevSharp = curSharp;
                prevFlat = curFlat;

            }
            if (sigFlat < sigSharp)
            {
                this.accidental = 'b';
            }
            else
            {
                this.accidental = '#';
            }
            
            this.Dir = pattern.Dir;
        }

        /// <summary>
        /// The result is cached after the first call, so a later change to accidental reaches
        /// neither the key signature nor GetNoteName.
        /// </summary>
        public KeySignature GetKeySignature()
        {
            if (keySignature == null)
            {
                noteNames = new string[nums.Length];
                for (int i = 0; i < nums.Length; i++)
                {
                    noteNames[i] = Util.NoteNumToName(nums[i], accidental);
                }

                // When a letter appears both plain and altered and the neighbouring letter is
                // absent, the plain note takes the neighbour's letter. F and F# without E thus
                // become E# and F#, so each letter can appear once.
                if (Array.IndexOf(noteNames, "F") != -1 &&
                        Array.IndexOf(noteNames, "F#") != -1 &&
                        Array.IndexOf(noteNames, "E") == -1)
                {
                    noteNames[Array.IndexOf(noteNames, "F")] = "E#";
                }
                if (Array.IndexOf(noteNames, "C") != -1 &&
                        Array.IndexOf(noteNames, "C#") != -1 &&
                        Array.IndexOf(noteNames, "B") == -1)
                {
                    noteNames[Array.IndexOf(noteNames, "C")] = "B#";
                }


                if (Array.IndexOf(noteNames, "E") != -1 &&
                        Array.IndexOf(noteNames, "Eb") != -1 &&
                        Array.IndexOf(noteNames, "F") == -1)
                {
                    noteNames[Array.IndexOf(noteNames, "E")] = "Fb";
                }
                if (Array.IndexOf(noteNames, "B") != -1 &&
                        Array.IndexOf(noteNames, "Bb") != -1 &&
                        Array.IndexOf(noteNames, "C") == -1)
                {
                    noteNames[Array.IndexOf(noteNames, "B")] = "Cb";
                }

                List<int> keySigNotes = new List<int>();
                char[] keySigOrder = accidental == '#' ? keySigOrderSharp : keySigOrderFlat;
                // A letter enters the signature when its altered form is in the scale and its
                // plain form is not; for the F# of G major this adds F as 5.
                foreach (char n in keySigOrder)
                {
                    if (Array.IndexOf(noteNames, String.Format("{0}{1}", n, accidental)) != -1 &&
                        Array.IndexOf(noteNames, n.ToString()) == -1)
                    {
                        keySigNotes.Add(n - 'A');
                    }
                }
                keySignature = new KeySignature(accidental, keySigNotes);
            }
            return keySignature;
        }


        /// <summary>
        /// Spells each pitch with the current accidental but without the respellings made in
        /// GetKeySignature.
        /// </summary>
        public string[] GetAllNoteNames()
        {
            string[] noteNames = new string[nums.Length];
            for (int i = 0; i < nums.Length - 1; i++)
            {
                noteNames[i] = Util.NoteNumToName(nums[i], accidental);
            }
            return noteNames;
        }

        public string GetRootName() 
        {
            return Util.NoteNumToName(nums[0], accidental);
        }

        public override string ToString()
        {
            return String.Format("{0} {1}",GetRootName(),pattern.Name);
        }

        public class ContainedChord
        {
            public string Name;
            public int[] NoteNums;

            public ContainedChord(string name, int[] noteNums)
            {
                Name = name;
                NoteNums = noteNums;
            }
        }

        public ContainedChord[] FindChords()
        {
            return FindChords(59);
        }
        /// <summary>
        /// Tries every chord formula on every scale degree except the last entry of nums. A chord
        /// counts when each interval from that degree lands on a pitch class in the scale.
        /// Collection stops once the summed length of the chord names reaches maxLen, so later
        /// formulas are not tried.
        /// </summary>
        public ContainedChord[] FindChords(int maxLen)
        {
            List<ContainedChord> chords = new List<ContainedChord>();
            int len = 0;
            foreach (ChordFormula formula in ChordFormula.Formulas)
            {
                for (int i = 0; i < nums.Length - 1; i++)
                {
                    bool stillThere = true;
                    foreach (Interval j in formula.Intervals)
                    {
                        if (Array.IndexOf(nums, (nums[i] + (int)j) % 12) == -1)
                        {
                            stillThere = false;
                            break;
                        }
                    }
                    if (stillThere)
                    {
                        string name = Util.NoteNumToName(nums[i], accidental) + formula.Suffix;
                        int[] noteNums = new int[formula.Intervals.Length + 1];
                        noteNums[0] = nums[i];
                        for (int j = 0; j < formula.Intervals.Length; j++)
                        {
                            // Chord notes are pitch classes, wrapped mod 12 like nums.
                            noteNums[j + 1] = ((int)formula.Intervals[j] + nums[i]) % 12;
                        }
                        chords.Add(new ContainedChord(name, noteNums));

                        len += name.Length;
                        if (len >= maxLen)
                        {
                            return chords.ToArray() ;
                        }
                    }
                }
            }
            return chords.ToArray() ;
        }

        /// <summary>
        /// Returns an empty array when the pattern has no chord list; otherwise each chord is named
        /// from the root moved by its distance, using the scale's spelling.
        /// </summary>
        public string[] CommonlyPlayedChords {
            get {
                if (pattern.Chords == null)
                {
                    return new string[0];
                }
                List<string> chordNames = new List<string>();
                foreach (RelatedChord chord in pattern.Chords)
                {
                    chordNames.Add(String.Format("{0}{1}",
                        Util.NoteNumToName(RootNum + (int)chord.Distance, accidental),
                        chord.Suffix));
                }
                return chordNames.ToArray();
            }
        }

        /// <summary>
        /// Lists other standard patterns with the same step count whose step string is a rotation
        /// of this one, starting from rotation 1. Each pattern is added at most once, for its first
        /// matching rotation.
        /// </summary>
        public string[] OtherNames {
            get {
                List<string> others = new List<string>();

                foreach (Pattern pat in Pattern.StandardPatterns)
                {
                    if (pat == pattern)
                        continue;

                    int steps = pat.Steps.Length;
                    if (steps != pattern.Steps.Length)
                    {
                        continue;
                    }


                    int iStep = 0;
                    for (int i = 1; i < steps; i++)
                    {
                        iStep += pat.Steps[i - 1];
                        int j = 0;
                        for (; j < steps; j++)
                        {
                            // Compares this pattern's step j with the other pattern's step shifted
                            // by i; j reaches steps only when every position matches.
                            if (pat.Steps[(j + i) % steps] != pattern.Steps[j])
                            {
                                break;
                            }
                        }
                        if (j == steps)
                        {
                            others.Add(String.Format("{0} {1}", Util.NoteNumToName(rootNum - iStep, accidental), pat.Name));
                            break;
                        }
                    }
                    
                }
                return others.ToArray();
            }
        }
        

        /// <summary>
        /// Maps each word of the pattern name other than "arpeggio" to the other non-arpeggio
        /// standard patterns whose names contain it, each labelled with this scale's root string.
        /// Words with no match are left out.
        /// </summary>
        public Dictionary<string, string[]> GetSimilarlyNamedScales()
        {
            string[] bits = pattern.Name.Split();

            Dictionary<string, string[]> scalesByWord = new Dictionary<string, string[]>();

            foreach (string bit in bits)
            {
                if (bit == "arpeggio")
                {
                    continue;
                }

                List<string> scales = new List<string>();

                foreach (Pattern pat in Pattern.StandardPatterns)
                {
                    if (pat == this.pattern)
                    {
                        continue;
                    }
                    // IndexOf matches substrings, so a word also matches inside a longer word.
                    if (pat.Name.IndexOf(bit) != -1 && pat.Name.IndexOf("arpeggio") == -1)
                    {
                        scales.Add(String.Format("{0} {1}", root, pat.Name));
                    }
                }
                if (scales.Count != 0)
                {
                    scalesByWord.Add(bit, scales.ToArray());
                }
            }
            return scalesByWord;
        }



    }
    
}
