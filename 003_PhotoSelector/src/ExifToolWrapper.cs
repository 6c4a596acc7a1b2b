/*
 * Drives one ExifTool process in its stay-open mode: Start launches it, each command is written to
 * its standard input, and the output is read back up to the "{ready}" line. Execute holds the lock
 * for the whole write-and-read exchange, so answers from different threads do not interleave.
 * FetchExifFrom turns output lines into a description-to-value dictionary, and SetExifInto checks
 * the summary line. Start must come before any command, and Dispose asks the process to quit.
 */
namespace PhotoSelector
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using CyvaRia;

    /// <summary>
    /// Reads and writes image tags through one long-lived ExifTool process (-stay_open). Calls
    /// from several threads are run one after the other.
    /// </summary>
    public class ExifToolWrapper : IDisposable
    {
        private readonly object sync = new object();
        private Process process;
        private StreamWriter input;

        /// <summary>
        /// exiftool.exe beside the program, else exiftool from the PATH.
        /// </summary>
        private static string ExifToolPath
        {
            get
            {
                string beside = Path.Combine(Misc.ExeDirectory, "exiftool.exe");
                return File.Exists(beside) ? beside : "exiftool";
            }
        }

        public void Start()
        {
            lock (sync)
            {
                // "-@ -" makes ExifTool read its arguments from standard input, one per line, and
                // the common arguments apply UTF-8 file names to every command.
                var psi = new ProcessStartInfo(ExifToolPath, "-stay_open True -@ - -common_args -charset filename=utf8")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = Encoding.UTF8
                };
                process = Process.Start(psi);
                // Standard error is read asynchronously into the log, so its pipe cannot fill up
                // and stall the process.
                process.ErrorDataReceived += (s, e) => { if (!string.IsNullOrEmpty(e.Data)) Alerts.Log("exiftool: " + e.Data); };
                process.BeginErrorReadLine();
                // The writer uses UTF-8 without a byte order mark, so no mark is prepended to the
                // first argument.
                input = new StreamWriter(process.StandardInput.BaseStream, new UTF8Encoding(false));
            }
        }

        /// <summary>
        /// Runs one command, one argument a line, and returns its output up to {ready}.
        /// </summary>
        private List<string> Execute(IEnumerable<string> args)
        {
            lock (sync)
            {
                if (process == null || process.HasExited)
                {
                    throw new InvalidOperationException("ExifTool is not running");
                }
                foreach (string arg in args)
                {
                    // One argument per line means an argument cannot contain a newline.
                    input.Write(arg + "\n");
                }
                input.Write("-execute\n");
                input.Flush();
                var lines = new List<string>();
                string line;
                // The loop also ends if the output stream closes, returning whatever lines came
                // before.
                while ((line = process.StandardOutput.ReadLine()) != null && line != "{ready}")
                {
                    lines.Add(line);
                }
                return lines;
            }
        }

        /// <summary>
        /// Tag description to printed value ("Date/Time Original" → "2020:05:06 07:08:09"), GPS
        /// coordinates as "d m s.ss". tags are tag names (null for all).
        /// </summary>
        public Dictionary<string, string> FetchExifFrom(string path, IEnumerable<string> tags, bool keepEmptyValues)
        {
            // "-c" formats GPS coordinates as degrees, minutes and seconds with two decimals.
            var args = new List<string> { "-c", "%d %d %.2f" };
            if (tags != null)
            {
                args.AddRange(tags.Select(t => "-" + t));
            }
            args.Add(path);
            var result = new Dictionary<string, string>();
            foreach (string line in Execute(args))
            {
                // Output lines look like "Date/Time Original : 2020:05:06 07:08:09"; the line is
                // split at the first ": ", and both sides are trimmed.
                int sep = line.IndexOf(": ", StringComparison.Ordinal);
                if (sep < 0)
                {
                    continue;
                }
                string value = line.Substring(sep + 2).Trim();
                if (keepEmptyValues || value.Length > 0)
                {
                    // A repeated description keeps the value of its last line.
                    result[line.Substring(0, sep).Trim()] = value;
                }
            }
            return result;
        }

        public bool SetExifInto(string path, string tag, string value, bool overwriteOriginal)
        {
            return SetExifInto(path, new Dictionary<string, string> { { tag, value } }, overwriteOriginal);
        }

        /// <summary>
        /// Writes tag name → value (an empty value deletes the tag); true when the file was
        /// written or already held these values.
        /// </summary>
        public bool SetExifInto(string path, Dictionary<string, string> tags, bool overwriteOriginal)
        {
            // Each pair becomes "-Tag=value"; with an empty value it becomes "-Tag=", which makes
            // ExifTool delete the tag.
            var args = tags.Select(t => $"-{t.Key}={t.Value}").ToList();
            if (overwriteOriginal)
            {
                args.Add("-overwrite_original");
            }
            args.Add(path);
            // The result comes from ExifTool's summary line, so any other output, such as an
            // error, gives false.
            return Execute(args).Any(l => l.Trim() == "1 image files updated" || l.Trim() == "1 image files unchanged");
        }

        public DateTime? GetCreationTime(string path)
        {
            var d = FetchExifFrom(path, new[] { "DateTimeOriginal" }, false);
            DateTime dt;
            // A value like "0000:00:00 00:00:00" fails the exact parse and yields null, as does a
            // missing tag.
            if (d.ContainsKey("Date/Time Original") && DateTime.TryParseExact(d["Date/Time Original"], "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
            {
                return dt;
            }
            return null;
        }

        /// <summary>
        /// The clockwise turn of a printed orientation: "Rotate 90 CW" → 90, "Rotate 180" → 180,
        /// "Rotate 270 CW" → 270, anything else 0.
        /// </summary>
        public static int OrientationString2Deg(string orientation)
        {
            // The number is searched anywhere in the text, so "Mirror horizontal and rotate 90 CW"
            // also gives 90.
            foreach (int deg in new[] { 90, 180, 270 })
            {
                if ((orientation ?? "").Contains(deg.ToString()))
                {
                    return deg;
                }
            }
            return 0;
        }

        public void Dispose()
        {
            lock (sync)
            {
                if (process == null)
                {
                    return;
                }
                try
                {
                    if (!process.HasExited)
                    {
                        // ExifTool is told to leave stay-open mode; if it has not exited within
                        // five seconds, it is killed.
                        input.Write("-stay_open\nFalse\n");
                        input.Flush();
                        if (!process.WaitForExit(5000))
                        {
                            process.Kill();
                        }
                    }
                }
                catch (Exception e)
                {
                    Alerts.Debug(e);
                }
                process.Dispose();
                // Clearing the process makes a second Dispose return at once and makes later
                // commands throw.
                process = null;
            }
        }
    }
}
