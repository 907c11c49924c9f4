/*
 * Defines scales and arpeggios as strings of semitone steps, each optionally carrying related
 * chords, a direction and a GiveToChord flag. The static patterns fill StandardPatternsArray and
 * the growable StandardPatterns list. GetByName searches that list by name, and GetOrCreate
 * searches it by steps, adding any unmatched step string as a new pattern. Intervals turns the
 * steps into pitch classes above the root.
 */
using System;
using System.Collections.Generic;

namespace Quaveza
{
	public enum Direction { Up = 1, Down = -1 };

	public class Pattern
	{
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}
		/// <summary>
		/// One digit per gap, each the semitones to the next note, so a gap above 9 can't be
		/// written.
		/// </summary>
		public string Steps;
		private Pattern[] similarScales;

		public static Pattern patMajor = new Pattern("major", "2212221");

		public static Pattern patPentMin = new Pattern(
			"pentatonic minor", "32232",
			new RelatedChord[] {
				new RelatedChord(0, "7"),
				new RelatedChord(Interval.p4, "7"),
				new RelatedChord(Interval.p5, "7"),
				new RelatedChord(Interval.maj2, "m"),
				new RelatedChord(Interval.maj3, "m"),
				new RelatedChord(Interval.maj6, "m"),
			}
		);

		/// <summary>
		/// patPentMin is declared above because static fields initialize in textual order; declared
		/// below, this array would hold null.
		/// </summary>
		public static Pattern patBlues = new Pattern(
			"blues", "321132",
			new RelatedChord[] {
				new RelatedChord(0, "7"),
				new RelatedChord(Interval.p4, "7"),
				new RelatedChord(Interval.p5, "7"),
			},
			new Pattern[] { patPentMin }
		);

		public static Pattern patPentMaj = new Pattern(
			"pentatonic major", "22323",
			new RelatedChord[] {
				new RelatedChord(0, ""),
				new RelatedChord(Interval.p4, ""),
				new RelatedChord(Interval.p5, ""),
			}
		);

		public static Pattern patNatMin = new Pattern("natural minor", "2122122");

		public static Pattern patHarMin = new Pattern("harmonic minor", "2122131");

		public static Pattern patMelMinUp = new Pattern("melodic minor (ascending)", "2122221", false);

		/// <summary>
		/// Has the same steps as patNatMin and differs only by Dir, which Equals compares but
		/// GetOrCreate does not.
		/// </summary>
		public static Pattern patMelMinDown = new Pattern("melodic minor (descending)", "2122122", Direction.Down, false);

		public static Pattern patDorian = new Pattern("dorian", "2122212");

		public static Pattern patPhrygian = new Pattern("phrygian", "1222122");

		public static Pattern patLydian = new Pattern("lydian", "2221221");

		public static Pattern patMixolydian = new Pattern("mixolydian", "2212212");

		public static Pattern patLocrian = new Pattern("locrian", "1221222");

		public static Pattern patArabic = new Pattern("arabic", "1312131");

		public static Pattern patHungarianGypsy = new Pattern("hungarian gypsy", "2131131");

		public static Pattern patWholeTone = new Pattern("whole tone", "222222");

		public static Pattern patAugmented = new Pattern("augmented", "313131");

		public static Pattern patPhrygianDominant = new Pattern("phrygian dominant", "1312122");

		public static Pattern patArpeggioMajor = new Pattern("major arpeggio", "435", false);

		public static Pattern patArpeggioMinor = new Pattern("minor arpeggio", "345", false);

		public static Pattern patArpeggioAug = new Pattern("augmented arpeggio", "444", false);

		public static Pattern patArpeggioDim = new Pattern("diminished arpeggio", "336", false);

		public static Pattern patArpeggio7 = new Pattern("7th arpeggio", "4332", false);

		public static Pattern patArpeggioMaj7 = new Pattern("major 7th arpeggio", "4341", false);

		public static Pattern patArpeggioMin7 = new Pattern("minor 7th arpeggio", "3432", false);

		public static Pattern[] StandardPatternsArray =
		{
			patMajor,

			patPentMin,
			patBlues,
			patPentMaj,

			patNatMin,
			patHarMin,
			patMelMinUp,
			patMelMinDown,

			patDorian,
			patPhrygian,
			patLydian,
			patMixolydian,
			patLocrian,

			patArabic,
			patHungarianGypsy,
			patWholeTone,
			patAugmented,
			patPhrygianDominant,

			patArpeggioMajor,
			patArpeggioMinor,
			patArpeggioAug,
			patArpeggioDim,

			patArpeggio7,
			patArpeggioMaj7,
			patArpeggioMin7,
		};

		/// <summary>
		/// A copy of the array that GetOrCreate extends at run time, while the array keeps only the
		/// built-in patterns.
		/// </summary>
		public static List<Pattern> StandardPatterns = new List<Pattern>(StandardPatternsArray);

		/// <summary>
		/// Compares names exactly and throws IndexOutOfRangeException when none matches.
		/// </summary>
		public static Pattern GetByName(string name)
		{
			foreach (Pattern p in StandardPatterns)
			{
				if (p.Name == name)
				{
					return p;
				}
			}
			throw new IndexOutOfRangeException();
		}

		/// <summary>
		/// Matches on steps only, so a found pattern keeps its own name and the name argument is
		/// used only for a new pattern. That new pattern gets GiveToChord false and stays in the
		/// shared list for later calls. "2122122" returns patNatMin, never patMelMinDown.
		/// </summary>
		public static Pattern GetOrCreate(string patternString, string name)
		{
			foreach (Pattern st in StandardPatterns)
			{
				if (st.Steps == patternString)
				{
					return st;
				}
			}
			Pattern ret = new Pattern(name, patternString, false);
			StandardPatterns.Add(ret);
			return ret;
		}

		public string ExtraNote;
		private RelatedChord[] relatedChords;
		public Direction Dir = Direction.Up;
		public bool GiveToChord = true;

		/// <summary>
		/// Optional arguments are told apart by their run-time type, in any order, and other types
		/// are ignored. A lone RelatedChord[] passes straight in as argv through array covariance
		/// instead of being wrapped. Without the first check its elements would be looped over,
		/// none would match, and the chords would stay null.
		/// </summary>
		public Pattern(string name, string steps, params object[] argv)
		{
			Name = name;
			Steps = steps;
			if (argv.GetType() == typeof(RelatedChord[]))
			{
				this.relatedChords = (RelatedChord[])argv;
				return;
			}
			foreach (object o in argv)
			{
				if (o.GetType() == typeof(Direction))
				{
					Dir = (Direction)o;
				}
				else if (o.GetType() == typeof(Pattern[]))
				{
					similarScales = (Pattern[])o;
				}
				else if (o.GetType() == typeof(RelatedChord[]))
				{
					relatedChords = (RelatedChord[])o;
				}
				else if (o.GetType() == typeof(bool))
				{
					GiveToChord = (bool)o;
				}
			}
		}

		public override bool Equals(object obj)
		{
			if (obj is Pattern)
			{
				// Two patterns are equal when their steps and direction match; a string equals a
				// pattern whose Steps it matches.
				return ((Pattern)obj).Steps == Steps && ((Pattern)obj).Dir == Dir;
			}
			else if (obj is String)
			{
				return (string)obj == Steps;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Running sum of the steps modulo 12, so the last entry is the octave back at 0; "2212221"
		/// gives 2, 4, 5, 7, 9, 11, 0.
		/// </summary>
		public int[] Intervals
		{
			get
			{
				int[] ret = new int[Steps.Length];
				int curr = 0;
				for (int i = 0; i < Steps.Length; i++)
				{
					curr += int.Parse(Steps.Substring(i, 1));
					ret[i] = curr % 12;
				}
				return ret;
			}
		}
		public override string ToString()
		{
			return Name;
		}
		private string _name;

		/// <summary>
		/// Null for patterns built without a RelatedChord[].
		/// </summary>
		public RelatedChord[] Chords
		{
			get { return relatedChords; }
		}
	}
}
