/*
 * Static logging and message-box helper shared by the rest of the program. Info, Warning, Error
 * and Debug store their raw text in LastMessage and show a box when the process runs interactively
 * (Debug only in DebugMode). They then hand the text and arguments to the private Log when
 * LogLevel allows it. Log formats the message, renames the file with a timestamp suffix once it
 * grows past MaxFileSize, and appends an entry; any failure while writing is swallowed and shown
 * only in debug mode. The file path comes from LogDir or LogFile, whose setters both create the
 * containing directory.
 */
using System;
using System.IO;
using System.Windows.Forms;


namespace CyvaRia {
	public static class Alerts {
		/// <summary>
		/// USER, APPLICATION and TMP each derive a path in the LogDir setter; CUSTOM is reached
		/// only through the LogFile setter.
		/// </summary>
		public enum LogDirectory { APPLICATION, USER, TMP, CUSTOM };
		/// <summary>
		/// The order matters because Warning and Error compare with &gt;=: ERROR logs errors only,
		/// WARNING adds warnings, and ALL also logs Info. Any level but NONE logs Debug and the
		/// public Log overloads.
		/// </summary>
		public enum LogLevels { NONE, ERROR, WARNING, ALL };

		private static LogDirectory logDir;
		/// <summary>
		/// The single path that every write, rotation and delete uses.
		/// </summary>
		private static string logFile;
		
		public static bool DebugMode {
			get; set;
		}
		public static LogLevels LogLevel {
			get; set;
		}
		public static string AppName {
			get; set;
		}
		public static LogDirectory LogDir {
			get {
				return logDir;
			}
			set {
				logDir = value;
				switch (value) {
				case LogDirectory.USER:
					logFile = Misc.GetUserPath ("log");
					break;
				case LogDirectory.APPLICATION:
					logFile = Path.ChangeExtension (Misc.ExePath, ".log");
					break;
				case LogDirectory.TMP:
					// The TMP path is the temp directory, a separator and the executable name with
					// ".log" added.
					logFile = String.Format (
						"{0}{1}{2}.log", Path.GetTempPath (), 
						Path.DirectorySeparatorChar, Misc.ExeName);
					break;
				case LogDirectory.CUSTOM:
					throw new InvalidOperationException (
						"Custom directory can be set only seting LogFile");
				}

				// A path with no directory part, such as a bare "app.log", has no folder to create
				// and is rejected.
				string dir = Path.GetDirectoryName (logFile);
				if (String.IsNullOrEmpty (dir)) {
					throw new Exception ("Full path must be given: " + logFile);
				} else if (!Directory.Exists (dir)) {
					Directory.CreateDirectory (dir);
				}
			}
		}
		/// <summary>
		/// Set a custom log file path; LogDir becomes CUSTOM
		/// </summary>
		/// <value>The log file.</value>
		public static string LogFile {
			get {
				return logFile;
			}
			set {
				logFile = value;
				string dir = Path.GetDirectoryName (logFile);
				if (String.IsNullOrEmpty (dir)) {
					throw new Exception ("Full path must be given: " + logFile);
				} else if (!Directory.Exists (dir)) {
					Directory.CreateDirectory (dir);
				}
				// The store is marked CUSTOM only after the directory check has passed.
				logDir = LogDirectory.CUSTOM;
			}
		}
		/// <summary>
		/// Size in bytes above which Log rotates the file; the default of 10 * 1024 * 1024 is
		/// 10,485,760.
		/// </summary>
		public static int MaxFileSize {
			get; set;
		}
		/// <summary>
		/// Holds the text before argument substitution.
		/// </summary>
		public static string LastMessage {
			get; private set;
		}
		
		
		

		static Alerts() {
			DebugMode = false;
			MaxFileSize = 10 * 1024 * 1024;
			LogLevel = LogLevels.ERROR;
			// Setting LogDir here derives logFile, so writes have a path from the start.
			LogDir = LogDirectory.USER;
			AppName = Misc.ProductName;
		}


		/// <summary>
		/// msg is used as a format string with msgPrms, so any literal braces in it must be doubled
		/// (see Escape).
		/// </summary>
		private static void Log (string msgType, string msg, params object[] msgPrms) {
			if (LogLevel == LogLevels.NONE || LogFile == "") {
				return;
			}

			try {
				FileInfo fi = new FileInfo (LogFile);

				// Rotation if size is > MaxFileSize
				if (fi.Exists && fi.Length > MaxFileSize) {
					// The rotated name is the full path plus a 14-digit yyyyMMddHHmmss stamp. A
					// file of that name, left by a rotation in the same second, is deleted first
					// because File.Move does not overwrite.
					string ts = DateTime.Now.ToString ("yyyyMMddHHmmss");
					if (File.Exists (LogFile + ts)) {
						File.Delete (LogFile + ts);
					}
					File.Move (LogFile, LogFile + ts);
				}
				// Opened in append mode. Each entry starts with a blank line, then the date, time
				// and type on one line, then the message indented by a tab.
				using (StreamWriter sw = new StreamWriter (LogFile, true)) {
					sw.WriteLine(String.Format ("{0}{1} {2} {3}{0}\t{4}",
						Environment.NewLine,
						DateTime.Now.ToLongDateString (), 
						DateTime.Now.ToLongTimeString (),
						msgType,
						String.Format (msg, msgPrms)));
				}

			} catch (Exception e) {
				// Logging errors are never rethrown, so a caller never fails because of its log.
				if (DebugMode && Environment.UserInteractive) {
					MessageBox.Show (e.ToString (), AppName,
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			
		}
		

		public static void Info (string text, params object[] msgPrms) {
			LastMessage = text;
			if (Environment.UserInteractive) {
				MessageBox.Show (String.Format (text, msgPrms), AppName,
					MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			if (LogLevel == LogLevels.ALL) {
				// Info entries carry an empty type.
				Log ("", text, msgPrms);
			}
		}
		

		public static void Warning (Exception xcp) {
			// The exception text becomes the format string, so it is escaped first.
			Warning (Escape (Exc2Str (xcp)));
		}
		

		public static void Warning (string text, params object[] msgPrms) {
			LastMessage = text;
			if (Environment.UserInteractive) {
				MessageBox.Show (String.Format (text, msgPrms), AppName,
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			if (LogLevel >= LogLevels.WARNING) {
				Log ("Warning", text, msgPrms);
			}
		}
		
		public static void Error (Exception xcp) {
			Error (Escape (Exc2Str (xcp)));
		}
		
		public static void Error (string text, params object[] msgPrms) {
			LastMessage = text;
			if (Environment.UserInteractive) {
				MessageBox.Show (String.Format (text, msgPrms), AppName,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			if (LogLevel >= LogLevels.ERROR) {
				Log ("ERROR", text, msgPrms);
			}
		}
		
		
		public static void Debug (Exception xcp) {
			// Unlike Warning and Error, Debug always logs the full ToString with its stack trace,
			// whatever DebugMode is.
			Debug(Escape (xcp.ToString()));
		}

		
		public static void Debug (string text, params object[] msgPrms) {
			LastMessage = text;
			if (DebugMode && Environment.UserInteractive) {
				MessageBox.Show (String.Format (text, msgPrms), AppName,
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			if (LogLevel != LogLevels.NONE) {
				Log ("DEBUG MESSAGE", text, msgPrms);
			}
		}
		
		
		public static void Log (string text, params object[] msgPrms) {
			Log ("", text, msgPrms);
		}


		public static void Log (Exception xcp) {
			Log ("", Escape (xcp.ToString()));
		}

		/// <summary>
		/// Returns true only for Yes. It throws when not interactive, since no one could answer.
		/// </summary>
		public static bool Ask (string text, params object[] msgPrms) {
			if (!Environment.UserInteractive) {
				throw new InvalidOperationException ("MessageBox question in not user interactive mode");
			}
			return MessageBox.Show (String.Format (text, msgPrms), AppName,
				MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}
		

		/// <summary>
		/// Returns true when no path is set, or when the file is absent or was deleted; returns
		/// false if deletion failed.
		/// </summary>
		public static bool DeleteLogFile (bool reopen) {
			if (LogFile == "") {
				return true;
			}
			try {
				if (File.Exists(LogFile)) {
					File.Delete (LogFile);
				}
			} catch (Exception e) {
				if (DebugMode && Environment.UserInteractive) {
					MessageBox.Show (e.ToString (), AppName, 
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				return false;
			}

			return true;
		}


		private static string Exc2Str (Exception xcp) {
			// In debug mode the full text of the exception is used; otherwise only its message and
			// the message of each inner exception, one per line and outermost first. For example,
			// "Load failed" wrapping "File not found" gives two lines.
			if (DebugMode) {
				return xcp.ToString();
			}
			string msg = xcp.Message;
			while (xcp.InnerException != null) {
				xcp = xcp.InnerException;
				msg += Environment.NewLine + xcp.Message;
			}
			return msg;
		}

		/// <summary>
		/// An exception's text is passed on as the format string, so its braces are doubled.
		/// </summary>
		private static string Escape (string text) {
			return text.Replace ("{", "{{").Replace ("}", "}}");
		}
	}
}
