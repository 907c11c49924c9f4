/*
 * Identifies one string and fret, and derives its pitch from a Tuning's per-string note numbers
 * and octaves, either as a MIDI note or as a pitch class from 0 to 11.
 */
using SimpleMidiLib;

namespace Quaveza
{
	public class FretLocation
	{
		public int StringIndex;
		public int FretIndex;

		public FretLocation(int stringIndex, int fretIndex)
		{
			StringIndex = stringIndex;
			FretIndex = fretIndex;
		}

		public byte GetMidiNoteNum(Tuning tuning)
		{
			return MidiPlayer.GetMidiNote(tuning.NoteNums[StringIndex] + FretIndex, tuning.Octaves[StringIndex]);
		}

		public int GetNoteNum(Tuning tuning)
		{
			// Wraps past the octave: string note 7 at fret 5 gives 12 % 12 = 0.
			return (tuning.NoteNums[StringIndex] + FretIndex) % 12;
		}

		public override bool Equals(object obj)
		{
			if (obj.GetType() == typeof(FretLocation))
			{
				FretLocation fl = (FretLocation)obj;
				return fl.StringIndex == StringIndex && fl.FretIndex == FretIndex;
			}
			else
			{
				return false;
			}
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public bool Is(int stringIndex, int fretIndex)
		{
			return stringIndex == StringIndex && fretIndex == FretIndex;
		}
	}
}
