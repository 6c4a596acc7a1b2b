namespace NorneRel
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Text.RegularExpressions;
    using NorneRel.Properties;

    /// <summary>
    ///   Versions of current and available software.
    /// </summary>
    internal class AppVersions
    {
        /// <summary>
        ///   Initializes a new instance of the AppVersions class.
        /// </summary>
        /// <param name="path">
        ///   The full path of the target application.
        /// </param>
        public AppVersions(string path)
        {
            // IsSuccess stays true only if the local file is read, the check URL answers and its
            // reply matches the Response pattern.
            this.IsSuccess = true;
            this.AppName = Path.GetFileNameWithoutExtension(path);

            try
            {
                // Uses the product version parts, not the file version parts, so both sides of
                // IsNewer come from the product version.
                this.LocalVersion = Fvi2V(FileVersionInfo.GetVersionInfo(path));
                this.LocalDate = File.GetLastWriteTime(path).Date;
                using var wc = new WebClient();
                // The application name is appended as it stands, e.g. "…index.cgi?name=" +
                // "TotalReminder".
                var response = wc.DownloadString(Settings.Default.CheckUrl + this.AppName);

                // Group 1 must parse as a Version and group 2 as a date in the current culture; a
                // parse failure throws and lands in the catch.
                var regex = new Regex(Settings.Default.Response);
                var match = regex.Match(response);
                if (match.Success)
                {
                    this.OnlineVersion = new Version(match.Groups[1].Value);
                    this.OnlineDate = DateTime.Parse(match.Groups[2].Value);
                }
                else
                {
                    this.IsSuccess = false;
                }
            }
            catch
            {
                // Any failure, whether reading the file, the network or parsing, counts as a
                // failed check. Properties set before the failure keep their values.
                this.IsSuccess = false;
            }
        }

        /// <summary>
        ///   Gets the locally installed version.
        /// </summary>
        public Version LocalVersion { get; private set; }

        /// <summary>
        ///   Gets the available version.
        /// </summary>
        public Version OnlineVersion { get; private set; }

        /// <summary>
        ///   Gets the locally installed date.
        /// </summary>
        public DateTime LocalDate { get; private set; }

        /// <summary>
        ///   Gets the available date.
        /// </summary>
        public DateTime OnlineDate { get; private set; }

        /// <summary>
        ///   Gets the application name.
        /// </summary>
        public string AppName { get; private set; }

        /// <summary>
        ///   Gets a value indicating whether the available version is newer.
        /// </summary>
        public bool IsNewer
        {
            get
            {
                return this.OnlineVersion > this.LocalVersion;
            }
        }

        /// <summary>
        ///   Gets a value indicating whether the software has been successfully checked online.
        /// </summary>
        public bool IsSuccess { get; private set; }

        /// <summary>
        ///   Parses a FileVersionInfo and returns the Version representation for it.
        /// </summary>
        /// <param name="fvi">
        ///   The FileVersionInfo to be parsed.
        /// </param>
        /// <returns>
        ///   The parsed Version object.
        /// </returns>
        private static Version Fvi2V(FileVersionInfo fvi)
        {
            return new Version(fvi.ProductMajorPart, fvi.ProductMinorPart, fvi.ProductBuildPart, fvi.ProductPrivatePart);
        }
    }
}
