namespace ChordLib
{
	/// <summary>
	/// One way of playing a chord: a fret for each string, counted from the capo, with -1 for an
	/// unplayed string.
	/// </summary>
	public class Fingering
	{
		private int[] frets;

		public Fingering(int[] frets)
		{
			this.frets = frets;
		}

		public bool IsPlayed(int stringIndex)
		{
			return frets[stringIndex] != -1;
		}

		public int GetFretNum(int stringIndex)
		{
			return frets[stringIndex];
		}
	}
}
