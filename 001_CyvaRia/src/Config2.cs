/*
 * Joins a per-user Config and a system Config behind one set of indexers. A read tries the
 * preferred store (the user store while UserFirst is true) and falls back to the other when the
 * value is null or empty. A write goes to the user store when UserFirst is set and that store is
 * writable, and otherwise to the system store. Load and Save act on both stores, and Get<T>
 * converts a looked-up string to the type of a given default.
 */
using System;
using System.IO;

namespace CyvaRia
{
	public class Config2
	{
		private readonly Config user;
		private readonly Config sys;
		/// <summary>
		/// True by default, so user values override system values.
		/// </summary>
		private bool userFirst = true;

		public Config User
		{
			get {
				return user;
			}
		}

		public Config Sys
		{
			get {
				return sys;
			}
		}

		public bool UserFirst
		{
			get {
				return userFirst;
			}
			set {
				userFirst = value;
			}
		}

		public bool IsLoaded
		{
			get {
				return sys.IsLoaded && user.IsLoaded;
			}
		}

		public bool AutoSave
		{
			set {
				// The same flag goes to both stores.
				user.AutoSave = sys.AutoSave = value;
			}
		}



		public Config2 ()
		{
			user = new Config (Config.UserConf, true);
			sys = new Config ();
		}


		public Config2 (string relatPath)
		{
			// The user file lives under the ApplicationData folder, for example relatPath
			// "app\app.conf" gives "<ApplicationData>\app\app.conf". The system store here is
			// read-only.
			string upath = String.Format ("{0}{1}{2}",
				Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData),
				Path.DirectorySeparatorChar, relatPath);
			user = new Config (upath, true);
			sys = new Config { ReadOnly = true };
		}


		public Config2 (string upath, string spath)
		{
			user = new Config (upath, true);
			sys = new Config (spath, false) { ReadOnly = true };
		}

		public bool Load ()
		{
			// Because && short-circuits, the system store is not loaded when the user store fails.
			return user.Load () && sys.Load ();
		}


		public bool Save ()
		{	
			bool success = true;
			// Read-only stores are skipped. The system store is not saved once the user save has
			// failed, and the result is false if either save fails.
			if (!user.ReadOnly) {
				success = user.Save ();
			}
			if (!sys.ReadOnly) {
				success = success && sys.Save ();
			}
			return success;
		}

		
		public string this [string key]
		{
			get {
				string val;
				if (userFirst) {
					val = user [key];
					// An empty string counts as missing, so an empty value in one store cannot
					// hide a value in the other.
					if (String.IsNullOrEmpty (val)) {
						val = sys [key];
					}
				} else {
					val = sys [key];
					if (String.IsNullOrEmpty (val)) {
						val = user [key];
					}
				}
				return val;
			}
			set {
				if (userFirst && !user.ReadOnly) {
					user [key] = value;
				} else {
					sys [key] = value;
				}
			}
		}
		

		public string this [string category, string key]
		{
			get {
				string val;
				if (userFirst) {
					val = user [category, key];
					if (String.IsNullOrEmpty(val)) {
						val = sys [category, key];
					}
				} else {
					val = sys [category, key];
					if (String.IsNullOrEmpty (val)) {
						val = user [category, key];
					}
				}
				return val;
			}
			set {
				if (userFirst && !user.ReadOnly) {
					user [category, key] = value;
				} else {
					sys [category, key] = value;
				}
			}
		}


		// returns defaultVal if the value is not T or convertable to T
		public T Get<T> (string category, T defaultVal)
		{
			try {
				// This overload looks up category through the single-key indexer. The target type
				// is the runtime type of defaultVal: "42" with a default of 0 gives 42, while
				// "abc" throws FormatException and returns 0. A null defaultVal makes GetType
				// throw, which is caught, so null comes back.
				return (T) Convert.ChangeType (this [category], defaultVal.GetType ());
			} catch {
				return defaultVal;
			}
		}

		// returns defaultVal if the value is not T or convertable to T
		public T Get<T> (string category, string key, T defaultVal)
		{
			try {
				return (T) Convert.ChangeType (this [category, key], defaultVal.GetType ());
			} catch {
				return defaultVal;
			}
		}
	}
}
