/*
 * Maps a scale onto a fretted instrument. Each string's open pitch class comes from the Tuning,
 * and scalerate fills a strings-by-frets grid with the scale-degree index sounding at each fret,
 * or -1 where the scale has no note. The accessors and ToString then turn a grid cell into a note
 * name, a pitch class or a letter. To do that they use the Scale built by the most recent
 * scalerate call.
 */
using System;
using System.Text;

namespace Quaveza
{
    public class FretBoard
    {
        /// <summary>
        /// Open-string pitch classes, one per string; the length of this array sets the string
        /// count.
        /// </summary>
        int[] noteNums ;

        Tuning tuning;
        int nStrings;
        int nFrets;

        /// <summary>
        /// board[string][fret] holds an index into scale.Nums, or -1 for a fret that plays no scale
        /// note.
        /// </summary>
        int[][] board;

        public Scale scale;

        public int NumStrings { get { return nStrings; } }
        public int NumFrets { get { return nFrets; } }

        public string TuningName
        {
            get { return tuning.Name; }
        }

        public Tuning Tuning
        {
            get { return tuning; }
        }

        public FretBoard(int nFrets, Tuning tuning)
        {
            this.tuning = tuning;
            this.noteNums = tuning.NoteNums;
            
            this.nStrings = noteNums.Length;
            this.nFrets = nFrets;

            board = new int[nStrings][];
            for (int i = 0; i < nStrings; i++)
            {
                board[i] = new int[nFrets];
                for (int j = 0; j < nFrets; j++)
                {
                    // -1 marks a fret with no scale note until scalerate fills the grid.
                    board[i][j] = -1;
                }
            }


        }

        /// <summary>
        /// For each string, finds the lowest fret among the first twelve whose pitch class is in
        /// the scale, then walks up the string by the pattern's step sizes, writing the degree
        /// index at each fret it lands on. For example, take an E string (4) and steps 2212221 from
        /// C: Nums is 0,2,4,5,7,9,11,0, so fret 0 gets degree 2, a step of 1 puts degree 3 at fret
        /// 1, and a step of 2 puts degree 4 at fret 3. The grid itself is returned.
        /// </summary>
        public int[][] scalerate(string start, Pattern pattern)
        {
            scale = new Scale(start, pattern);
            int prevId = -1;
            for (int i = 0; i < nStrings; i++)
            {
                // Frets the new scale does not reach are cleared of an earlier scale's notes.
                for (int k = 0; k < nFrets; k++)
                    board[i][k] = -1;
                int j = 0;
                for (; j < 12; j++)
                {
                    prevId = Array.IndexOf(scale.Nums, (noteNums[i] + j) % 12);
                    if ( prevId != -1)
                    {
                        break;
                    }
                }
                for (; j < nFrets; )
                {
                    board[i][j] = prevId;
                    j += int.Parse(scale.pattern.Steps[prevId].ToString());
                    // Degrees wrap modulo the step count, so the repeated root at the end of Nums
                    // is never stored and board values stay below pattern.Steps.Length.
                    prevId = (prevId + 1) % pattern.Steps.Length;
                }
            }

            return board;
        }

        public string GetNoteName(int stringIndex, int fretIndex)
        {
            if (board[stringIndex][fretIndex] == -1)
            {
                return null;
            }
            return scale.GetNoteName(board[stringIndex][fretIndex]);
        }

        public int GetNoteIndex(int stringIndex, int fretIndex) {
            return board[stringIndex][fretIndex];
        }

        public int GetNoteNum(int stringIndex, int fretIndex)
        {
            int steps = GetNoteIndex(stringIndex, fretIndex);
            if (steps == -1)
            {
                return -1;
            }
            return scale.Nums[steps];
        }

        public int GetNoteLetterNum(int stringIndex, int fretIndex)
        {

            string noteName = GetNoteName(stringIndex, fretIndex);
            return noteName[0] - 'A';
        }

        public string GetStringLabel(int stringIndex)
        {
            return Util.NoteNumToName(noteNums[stringIndex], scale.accidental);
        }

        public override string ToString()
        {
            StringBuilder ret = new StringBuilder();

            for (int i = nStrings - 1; i >= 0; i--)
            {
                ret.AppendFormat("{0,-1}: |",
                    Util.NoteNumToName(noteNums[i], scale.accidental));
                for (int j = 0; j < nFrets; j++)
                {
                    if (board[i][j] == -1)
                    {
                        ret.Append("-  |");
                    }
                    else
                    {
                        ret.AppendFormat("{0,-3}|",
                            GetNoteName(i, j));
                    }
                }
                ret.Append("\n");
            }
            return ret.ToString();
        }


    }
}
