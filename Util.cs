/*
 * Converts between note names and pitch classes numbered 0 to 11 with A as 0, and parses tuning
 * strings into those numbers. Also provides small helpers for ordinals, Roman numerals and chord
 * inversion.
 */
using System;
using System.Collections.Generic;

namespace Quaveza
{
	public class Util
	{
		public static char AccidentalToChar(Accidental acc)
		{
			switch (acc)
			{
				case Accidental.Flat:
					return 'b';
				case Accidental.Sharp:
					return '#';
				case Accidental.Natural:
					return ' ';
				default:
					return '?';
			}
		}

		public static string NoteNumToName(int noteNum)
		{
			return NoteNumToName(noteNum, '#');//Sharp
		}

		public static string NoteNumToName(int noteNum, Accidental preferredAccidental)
		{
			return NoteNumToName(noteNum, AccidentalToChar(preferredAccidental));
		}

		public static string NoteNumToName(int noteNum, char preferredAccidental)
		{
			// Negative numbers are lifted into range first: -1 becomes 11, "G#".
			while (noteNum < 0)
			{
				noteNum += 12;
			}
			// Any char but 'b', including ' ' and '?', gives sharp names.
			if (preferredAccidental == 'b')
			{
				return flatNoteList[noteNum % 12];
			}
			else
			{
				return noteList[noteNum % 12];
			}
		}

		public static int NoteNameToNum(string name)
		{
			// A null here binds to the string overload, which then splits off the second
			// character.
			return NoteNameToNum(name, null);
		}

		public static int NoteNameToNum(string name, char sharpFlat)
		{
			return NoteNameToNum(name, sharpFlat.ToString());
		}

		public static int NoteNameToNum(string name, string sharpFlat)
		{
			// "Bb" splits into "B" (2) and "b", giving (2 + 11) % 12 = 1; an unknown letter
			// returns -1.
			if (sharpFlat == null && name.Length > 1)
			{
				sharpFlat = name.Substring(1, 1);
				name = name.Substring(0, 1);
			}

			int ret = Array.IndexOf(noteList, name.ToUpper());
			if (ret == -1)
			{
				return -1;
			}
			else if (sharpFlat == "#")
			{
				ret = (ret + 1) % 12;
			}
			else if (sharpFlat == "b")
			{
				ret = (ret + 11) % 12;
			}
			return ret;
		}

		public static int[] TuningToNoteNums(string tuning)
		{
			return TuningToNoteNums(tuning, 0);
		}

		public static int[] TuningToNoteNums(string tuning, int capo)
		{
			List<int> ret = new List<int>();
			foreach (char c in tuning)
			{
				// Lowercase b is left out of the letters, so it always reads as a flat on the
				// previous note and is dropped when it comes first; "DADF#AD" gives 5, 0, 5, 9, 0,
				// 5.
				if ("ABCDEFGacdefg".IndexOf(c) != -1)
				{
					ret.Add((NoteNameToNum("" + c) + capo) % 12);
				}
				else if (c == 'b' && ret.Count >= 1)
				{
					ret[ret.Count - 1] = (ret[ret.Count - 1] + 11) % 12;
				}
				else if (c == '#' && ret.Count >= 1)
				{
					ret[ret.Count - 1] = (ret[ret.Count - 1] + 1) % 12;
				}
			}
			return ret.ToArray();
		}

		public static string IntToRomanNumeral(int i)
		{
			// Tens come out by recursion, so 14 gives "X" + "IV"; 0 and below give an empty
			// string.
			if (i >= 10)
			{
				return "X" + IntToRomanNumeral(i - 10);
			}
			else
			{
				switch (i)
				{
					case 1:
						return "I";
					case 2:
						return "II";
					case 3:
						return "III";
					case 4:
						return "IV";
					case 5:
						return "V";
					case 6:
						return "VI";
					case 7:
						return "VII";
					case 8:
						return "VIII";
					case 9:
						return "IX";
					default:
						return "";
				}
			}
		}

		public static string IntToOrdinal(int i)
		{
			string ret;
			if (i >= 10)
			{
				// All but the last digit become a prefix: 22 gives "2" + "2nd" = "22nd".
				ret = "" + i / 10;
			}
			else
			{
				ret = "";
			}
			// 11 to 13 take "th", like the other teens.
			switch (i / 10 % 10 == 1 ? -1 : i % 10)
			{
				case 1:
					return ret + "1st";
				case 2:
					return ret + "2nd";
				case 3:
					return ret + "3rd";
				default:
					return ret + (i % 10) + "th";
			}
		}

		/// <summary>
		/// chordIn holds intervals above an implied root at 0. The chord is rotated by steps,
		/// movement is the interval of the new bass note, and the other notes are re-measured from
		/// it. A major chord [4, 7] at steps 1 gives movement 4 and [3, 8].
		/// </summary>
		public static List<int> InvertIntervals(List<int> chordIn, int steps, out int movement)
		{
			List<int> chord = new List<int>();
			chord.Add(0);
			chord.AddRange(chordIn);
			int count = chord.Count;

			// Because the root is counted, a step count equal to the note count wraps to 0, root
			// position, with no movement.
			steps %= count;

			List<int> ret = new List<int>();
			movement = chord[steps];
			for (int i = 1; i < count; i++)
			{
				ret.Add((chord[(i + steps) % count] + 12 - movement) % 12);
			}
			return ret;
		}

		private static String[] noteList = { "A", "A#", "B", "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#" };
		private static String[] flatNoteList = { "A", "Bb", "B", "C", "Db", "D", "Eb", "E", "F", "Gb", "G", "Ab" };
	}
}
