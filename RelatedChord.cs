/*
 * Pairs an interval above a scale root with a chord suffix.
 */
namespace Quaveza
{
	public class RelatedChord
	{
		public Interval Distance;
		public string Suffix;

		public RelatedChord(Interval distance, string suffix)
		{
			Distance = distance;
			Suffix = suffix;
		}
	}
}
