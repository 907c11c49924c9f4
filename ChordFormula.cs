/*
 * Maps chord suffixes to the semitone intervals above a root, and turns an interval list back into
 * its formula. Interval values are semitone counts, so different names can share a value. Each
 * formula lists its intervals in the exact order that LookupByIntervals must be given them.
 */
using System;
using System.Collections.Generic;

namespace Quaveza
{
	/// <summary>
	/// Values are semitones above the root; aliases such as aug4 and dim5 are the same value, so a
	/// cast from an int can't tell them apart.
	/// </summary>
	public enum Interval
	{
		m2 = 1,
		maj2 = 2,
		m3 = 3,
		maj3 = 4,
		p4 = 5,
		aug4 = 6,
		dim5 = 6,
		p5 = 7,
		aug5 = 8,
		m6 = 8,
		maj6 = 9,
		dim7 = 9,
		m7 = 10,
		maj7 = 11,
	}

	public class ChordFormula
	{
		/// <summary>
		/// Lookup takes the first entry whose interval list matches exactly, so among lists that
		/// repeat ("aug7" and "7#5") the later one is never returned.
		/// </summary>
		public static ChordFormula[] Formulas =
		{
			new ChordFormula(new Interval[] {Interval.maj3, Interval.p5}, ""),
			new ChordFormula(new Interval[] {Interval.m3, Interval.p5}, "m"),
			new ChordFormula(new Interval[] {Interval.m3, Interval.aug4}, "dim"),
			new ChordFormula(new Interval[] {Interval.maj3, Interval.m6}, "aug"),
			new ChordFormula(new Interval[] {Interval.maj3, Interval.p5, Interval.m7}, "7"),
			new ChordFormula(new Interval[] {Interval.m3, Interval.p5, Interval.m7}, "m7"),
			new ChordFormula(new Interval[] {Interval.maj3, Interval.p5, Interval.maj7}, "maj7"),
			new ChordFormula(new Interval[] {Interval.m3, Interval.p5, Interval.maj7}, "mMaj7"),
			new ChordFormula(new Interval[] {Interval.m3, Interval.aug4, Interval.dim7}, "dim7"),
			new ChordFormula(new Interval[] {Interval.maj3, Interval.m6, Interval.m7}, "aug7"),
			new ChordFormula(new Interval[] {Interval.maj2, Interval.p5}, "sus2"),
			new ChordFormula(new Interval[] {Interval.p4, Interval.p5}, "sus4"),
			new ChordFormula(new Interval[] {Interval.maj3, Interval.aug4, Interval.m7}, "7b5"),
			new ChordFormula(new Interval[] {Interval.maj3, Interval.m6, Interval.m7}, "7#5"),
			new ChordFormula(new Interval[] {Interval.m3, Interval.aug4, Interval.m7}, "m7b5"),
			new ChordFormula(new Interval[] {Interval.m3, Interval.m6, Interval.m7}, "m7#5"),
			new ChordFormula(new Interval[] {Interval.maj3, Interval.p5, Interval.maj6}, "6"),
			new ChordFormula(new Interval[] {Interval.maj2, Interval.maj3, Interval.p5, Interval.maj6}, "69"),
			new ChordFormula(new Interval[] {Interval.maj3, Interval.p5, Interval.maj2}, "add2"),
			new ChordFormula(new Interval[] {Interval.maj3, Interval.p4, Interval.p5}, "add4"),
			new ChordFormula(new Interval[] {Interval.m3, Interval.p5, Interval.maj6}, "m6"),
			new ChordFormula(new Interval[] {Interval.maj2, Interval.maj3, Interval.p5, Interval.m7}, "9"),
			new ChordFormula(new Interval[] {Interval.maj2, Interval.maj3, Interval.p4, Interval.p5, Interval.m7}, "11"),
			new ChordFormula(new Interval[] {Interval.maj2, Interval.maj3, Interval.p4, Interval.maj6, Interval.p5, Interval.m7}, "13"),
			new ChordFormula(new Interval[] {Interval.m3, Interval.maj2, Interval.p5, Interval.m7}, "m9"),
			new ChordFormula(new Interval[] {Interval.m3, Interval.maj2, Interval.p4, Interval.p5, Interval.m7}, "m11"),
			new ChordFormula(new Interval[] {Interval.m3, Interval.maj2, Interval.p4, Interval.maj6, Interval.p5, Interval.m7}, "m13"),
		};

		/// <summary>
		/// Semitones above the root, in the order lookup compares them; the root itself is not
		/// listed.
		/// </summary>
		public Interval[] Intervals;
		public string Suffix;

		public ChordFormula(Interval[] intervals, string suffix)
		{
			Intervals = intervals;
			Suffix = suffix;
		}

		/// <summary>
		/// Matches count and order exactly, not as a set: [3, 7] returns the "m" formula, [7, 4]
		/// matches nothing, and "add2" matches only [4, 7, 2]. With no match it throws
		/// IndexOutOfRangeException instead of returning null, so callers must catch it to detect
		/// an unnamed chord.
		/// </summary>
		public static ChordFormula LookupByIntervals(List<int> intervals)
		{
			foreach (ChordFormula cf in ChordFormula.Formulas)
			{
				if (cf.Intervals.Length == intervals.Count)
				{
					int i;
					for (i = 0; i < cf.Intervals.Length; i++)
					{
						if ((int)cf.Intervals[i] != intervals[i])
						{
							break;
						}
					}
					// i reaches the full length only when the loop ran without a break, which
					// means every interval agreed.
					if (i == cf.Intervals.Length)
					{
						return cf;
					}
				}
			}
			throw new IndexOutOfRangeException();
		}
	}
}
