/*
 * Describes an instrument's tuning as a note string such as "EADGBE", plus the MIDI program used
 * to play it. Per-string pitch classes and octaves are derived lazily from that string and cached.
 * A fixed table of standard tunings ends with a "<Custom>" entry. Lookups by note string upcase
 * everything but 'b' before matching, and GetOrCreate validates its input, then returns a table
 * entry or a new tuning named after its notes.
 */
using SimpleMidiLib;
using System;
using System.Text;

namespace Quaveza
{
	public class Tuning
	{
		private string _name;

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}
		private string _noteString;

		public string NoteString
		{
			get { return _noteString; }
			// Clearing the cache makes NoteNums reparse the new notes on its next read.
			set { _noteString = value; _noteNums = null; }
		}
		private int[] _noteNums;

		public int[] NoteNums
		{
			get {
				if (_noteNums == null)
				{
					// Pitch classes with A as 0, one per note letter, each shifted by any b or #
					// that follows it.
					_noteNums = Util.TuningToNoteNums(_noteString);
				}
				return _noteNums;
			}
		}
		private int[] _octaves;
		private const int maxTuningLength = 12;
		private MidiPlayer.ProgramNumber _midiProgram = MidiPlayer.ProgramNumber.guitarElectricClean;

		public Tuning(string name, string notes, int[] octaves, MidiPlayer.ProgramNumber midiProgram)
		{
			Name = name;
			NoteString = notes;
			_octaves = octaves;
			// pianoAcousticGrand stands for "keep the default", so it can't be chosen through this
			// constructor and the Mandolin entry gets the clean electric guitar sound.
			if (midiProgram != MidiPlayer.ProgramNumber.pianoAcousticGrand)
			{
				_midiProgram = midiProgram;
			}
		}

		/// <summary>
		/// With no octaves given here, Octaves guesses them, and the program stays clean electric
		/// guitar.
		/// </summary>
		public Tuning(string name, string notes)
		{
			Name = name;
			NoteString = notes;
		}

		public override string ToString()
		{
			return Name;
		}

		public MidiPlayer.ProgramNumber MidiProgram
		{
			get { return _midiProgram; }
			set { _midiProgram = value; }
		}

		/// <summary>
		/// NoteStringToIndex falls back to the last entry, so "&lt;Custom&gt;" must stay at the
		/// end.
		/// </summary>
		public readonly static Tuning[] StandardTunings =
		{
			new Tuning("Guitar Standard", "EADGBE"),

			new Tuning("Bass Guitar", "EADG", new int[] {1, 2, 2, 2}, MidiPlayer.ProgramNumber.bassElectricFinger),

			new Tuning("Mandolin", "GDAE", new int[] { 5, 6, 7, 7}, MidiPlayer.ProgramNumber.pianoAcousticGrand),

			new Tuning("5-String Banjo", "GDGBD", new int[] { 5, 4, 4, 5, 5}, MidiPlayer.ProgramNumber.banjo),

			new Tuning("Guitar Dropped D", "DADGBE"),

			new Tuning("Guitar DADGAD", "DADGAD"),

			new Tuning("Guitar Open G", "DGDGBD"),

			new Tuning("Guitar Open D", "DADF#AD"),

			new Tuning("Guitar Open Em", "EBEGBE"),

			new Tuning("Guitar Detuned 1/2-step", "EbAbDbGbBbEb"),

			new Tuning("Ukulele (soprano)", "GCEA", new int[] {3, 4, 4, 5}, MidiPlayer.ProgramNumber.guitarSteelString),

			new Tuning("7-String Guitar", "BEADGBE"),

			new Tuning("5-String Bass Guitar", "BEADG", new int[] {1, 1, 2, 2, 2}, MidiPlayer.ProgramNumber.bassElectricFinger),

			new Tuning("6-String Bass Guitar", "BEADGC", new int[] {1, 1, 2, 2, 2, 3}, MidiPlayer.ProgramNumber.bassElectricFinger),
			
			new Tuning("<Custom>", ""),
		};

		public static string NoteStringToName(string noteString)
		{
			noteString = upcaseNoteString(noteString);
			foreach (Tuning t in StandardTunings)
			{
				if (t.NoteString == noteString)
				{
					return t.Name;
				}
			}
			// With no match, the upcased notes themselves serve as the name.
			return noteString;
		}

		private static string upcaseNoteString(string noteString)
		{
			StringBuilder ret = new StringBuilder();
			foreach (char c in noteString)
			{
				// 'b' is kept lowercase so a flat survives: "ebabdbgbbbeb" becomes "EbAbDbGbBbEb".
				if (c == 'b')
				{
					ret.Append(c);
				}
				else
				{
					ret.Append(Char.ToUpper(c));
				}
			}
			return ret.ToString();
		}

		public static int NoteStringToIndex(string noteString)
		{
			noteString = upcaseNoteString(noteString);
			for (int i = 0; i < StandardTunings.Length; i++)
			{
				if (StandardTunings[i].NoteString == noteString)
				{
					return i;
				}
			}
			return StandardTunings.Length - 1;
		}

		public static Tuning GetOrCreate(string noteString)
		{
			if (noteString == "")
			{
				throw new Exception("The tuning is blank.");
			}
			// Spaces and '#' pass this check; spaces are skipped when the notes are parsed.
			foreach (char c in noteString)
			{
				if ("abcdefgABCDEFG# ".IndexOf(c) == -1)
				{
					throw new Exception("You can't use '" + c + "' in a tuning.");
				}
			}
			noteString = upcaseNoteString(noteString);
			foreach (Tuning t in StandardTunings)
			{
				if (t.NoteString == noteString)
				{
					return t;
				}
			}
			int[] noteNums = Util.TuningToNoteNums(noteString);
			// Counted on parsed notes, so "F#" counts as one note.
			if (noteNums.Length > maxTuningLength)
			{
				throw new Exception(String.Format("A tuning can't be more than {0} notes.", maxTuningLength));
			}
			// The new tuning is named after its notes and is not added to StandardTunings.
			return new Tuning(noteString, noteString);
		}

		public string GetStringLabel(int stringIndex)
		{
			return GetStringLabel(stringIndex, Accidental.Sharp);
		}

		public string GetStringLabel(int stringIndex, Accidental accidental)
		{
			return Util.NoteNumToName(NoteNums[stringIndex], accidental);
		}

		public string GetNoteName(int stringIndex, int fretIndex)
		{
			return GetNoteName(stringIndex, fretIndex, Accidental.Sharp);
		}

		public string GetNoteName(int stringIndex, int fretIndex, Accidental accidental)
		{
			// The fret is added before naming, which wraps the octave: string E (7) at fret 5
			// gives 12, named "A".
			return Util.NoteNumToName(NoteNums[stringIndex] + fretIndex, accidental);
		}

		public bool IsCustom
		{
			get
			{
				return NoteString == "" || Name == "<Custom>";
			}
		}

		public int[] Octaves
		{
			get
			{
				if (_octaves == null)
				{
					// Octaves are guessed from 3, going up one whenever a string's pitch class is
					// not above the string before; for example EADGBE gives 3,4,4,4,5,5.
					_octaves = new int[NoteNums.Length];
					int prev = -1;
					int curr = 3;
					// Reading NoteNums on the line above has already filled _noteNums before this
					// bound reads it.
					for (int i = 0; i < _noteNums.Length; i++)
					{
						if (NoteNums[i] <= prev)
						{
							curr++;
						}
						_octaves[i] = curr;
						prev = NoteNums[i];
					}
				}
				return _octaves;
			}
		}
	}
}
