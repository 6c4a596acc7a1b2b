/*
 * Runs a Regex and collects the values captured by its numbered groups. Match scans the text
 * through every successive match and appends each capture of groups 1 and up, in order, to one
 * flat list. Captures and the indexer read that list, which is null after a failed match. The
 * static Extract and ExtractOne helpers build a throwaway instance and return an empty list or ""
 * in place of null.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CyvaRia
{
	public class RegexCaptures : IEnumerable<string>
	{
		public const RegexOptions IgnoreCase = RegexOptions.IgnoreCase;
		private readonly Regex r;
		/// <summary>
		/// Holds one match after another, groups 1..n in order, with every capture of a repeated
		/// group. For example, "(\d)-(\d)" on "1-2 3-4" gives ["1","2","3","4"].
		/// </summary>
		private List<string> captures;
		private bool isMatched;

		public List<string> Captures
		{
			get
			{
				return captures;
			}
		}

		public bool IsMatched
		{
			get
			{
				return isMatched;
			}
		}


		public int NrOfCaptures
		{
			get {
				if (captures == null) {
					// Throws until a match has succeeded.
					throw new NullReferenceException ("Match not called or failed");
				}
				return captures.Count;
			}
		}


		public RegexCaptures (string pattern) : this (pattern, null, RegexOptions.None)
		{
			
		}

		public RegexCaptures (string pattern, RegexOptions opt) : this (pattern, null, opt)
		{
			
		}

		public RegexCaptures (string pattern, string text) : this (pattern, text, RegexOptions.None)
		{
			
		}

		public RegexCaptures (string pattern, string text, RegexOptions opt)
		{
			r = new Regex (pattern, opt);
			// With text the match runs at once; with null text Match must be called later.
			if (text != null) {
				Match (text);
			}
		}

		public List<string> Match (string text)
		{
			Match m = r.Match (text);
			if (m.Success) {
				isMatched = true;
				captures = new List<string>();
				while (m.Success) {
					// Starts at 1 to skip group 0, the whole match.
					for (int i = 1; i < m.Groups.Count; i++) {
						foreach (Capture c in m.Groups[i].Captures) {
							captures.Add (c.Value);
						}
					}
					m = m.NextMatch();
				}
			} else {
				isMatched = false;
				// A failed match clears the results, so an earlier match's values do not linger.
				captures = null;
			}
			return captures;
		}

		public string this[int index]
		{
			get {
				if (captures == null) {
					throw new NullReferenceException ("Match not called or failed");
				}
				if (index < 0 || index >= captures.Count) {
					throw new IndexOutOfRangeException ("No captured string for this index");
				}
				return captures [index];
			}
		}

		public IEnumerator<string> GetEnumerator ()
		{
			// Enumerating before a successful match throws, since captures is null.
			return captures.GetEnumerator ();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
		{
			return captures.GetEnumerator ();
		}

		public static List<string> Extract (string pattern, string text)
		{
			return Extract (pattern, text, RegexOptions.None);
		}

		public static List<string> Extract (string pattern, string text, RegexOptions opt)
		{
			RegexCaptures rc = new RegexCaptures (pattern, text, opt);
			if (rc.captures == null) {
				return new List<string>();
			} else {
				return rc.captures;
			}
		}

		public static string ExtractOne (string pattern, string text)
		{
			return ExtractOne (pattern, text, RegexOptions.None);
		}

		public static string ExtractOne (string pattern, string text, RegexOptions opt)
		{
			RegexCaptures rc = new RegexCaptures (pattern, text, opt);
			// Returns the first capture of the first match, or "" when nothing matched or the
			// pattern has no groups.
			if (rc.captures == null || rc.captures.Count == 0) {
				return "";
			} else {
				return rc.captures [0];
			}
		}
	}
}
