/*
 * Provides string extensions: listing a folder's image files by extension, and checking a file
 * name.
 */
namespace PhotoSelector
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;

    public static class ExtensionMethods
    {
        /// <summary>
        /// The files of dir whose upper-cased extension is in extensions, sorted by name.
        /// </summary>
        public static IEnumerable<string> EnumerateFiles(this string dir, StringCollection extensions, bool recursive = false)
        {
            // The extension is upper-cased before the lookup, so the collection must hold
            // upper-case entries: "a.jpg" matches ".JPG", but not ".jpg".
            return Directory.EnumerateFiles(dir, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                            .Where(f => extensions.Contains(Path.GetExtension(f).ToUpper()))
                            .OrderBy(f => f, StringComparer.OrdinalIgnoreCase);
        }

        public static bool IsValidFilename(this string name)
        {
            // Empty or blank names and names containing any character forbidden by the platform
            // are rejected.
            return !string.IsNullOrWhiteSpace(name) && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }
    }
}
