/*
 * Loads a language file of "key = value" lines into a dictionary and returns translations, giving
 * back the key itself when no entry exists. The file is chosen either from a language code, mapped
 * through Misc.GetSysPath to a name with the "lstr-" prefix, or from a given path whose name holds
 * "lstr-" and two word characters. Load errors are reported through Alerts.Error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;


namespace CyvaRia
{
	public class LangStringTable
	{
		private readonly Dictionary<string, string> table = new Dictionary<string, string>();
		/// <summary>
		/// Group 1 is the trimmed key, which may not contain '='; group 2 is the trimmed, non-blank
		/// value. For example, "  title = Main window  " gives "title" and "Main window". Lines
		/// without '=' or with an empty value do not match and are skipped.
		/// </summary>
		private readonly RegexCaptures rc = new RegexCaptures ("^\\s*([^=]*[^\\s=])\\s*=\\s*(.*[^\\s])\\s*$");

		public const string defaultLang = "en";
		public const string extPrefix = "lstr-";	

		private string path;
		private string language = defaultLang;

		public string Language {
			get {
				return language;
			}
			set {
				SetLang (value);
			}
		}


		public LangStringTable ()  : this (defaultLang)
		{
			
		}


		public LangStringTable (string lang)
		{
			SetLang (lang);
		}


		public LangStringTable (string langFilePath, bool useDefaultOnError) {
			path = langFilePath;
			// Takes the two word characters after "lstr-", case-insensitively, so
			// ".../lstr-it.txt" gives "it". It returns "" when there is no match and, unlike
			// SetLang, does not lowercase.
			language = RegexCaptures.ExtractOne ("lstr-(\\w{2})", path, 
				RegexOptions.IgnoreCase);
			if (language.Length == 0) {
				if (useDefaultOnError) {
					SetLang (defaultLang);
				} else {
					throw new FormatException ("Invalid filename for a LangStringTable file: " + langFilePath);
				}
			} else {
				Load ();
			}
		}


		private void SetLang (string lang)
		{
			// An empty code falls back to "en"; other codes are lowercased, so "IT" and "it" map
			// to the same file.
			language = lang.Length == 0 ? defaultLang : lang.ToLower ();
			path = Misc.GetSysPath (extPrefix + language);
			Load ();
		}
		

		private void Load ()
		{
			try {
				using (StreamReader sr = new StreamReader(path)) {
					// The table is cleared only after the file has opened, so a missing file keeps
					// the previous entries.
					table.Clear ();
					string line;
					while ((line = sr.ReadLine ()) != null) {	
						rc.Match (line);
						if (rc.IsMatched) {
							// Dictionary.Add throws on a duplicate key, which ends reading at that
							// line; entries read before it stay in the table.
							table.Add (rc[0], rc[1]);
						}
					}
				}
			}
			catch (Exception e) {
				Alerts.Error (e);
			}
		}

		
		public string this [string index]
		{
			get {
				if (table.ContainsKey (index)) {
					return table [index];
				} else {
					// A missing key returns the key itself, so untranslated text shows up as its
					// key.
					return index;
				}
			}
		}


		public bool Exists (string index)
		{
			return table.ContainsKey (index);
		}
	}
}
