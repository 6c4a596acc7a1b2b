/*
 * Reads a .lst file into a list of full paths that is fixed once the constructor finishes, and
 * enumerates them in file order. IsFileList decides by extension and existence alone.
 */
namespace PhotoTools
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// The paths listed in a .lst file, one a line; relative ones are taken against the list's
    /// folder.
    /// </summary>
    public class FileList : IEnumerable<string>
    {
        private readonly List<string> files;

        public FileList(string path, bool onlyExisting)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            // Blank lines are dropped; a relative line such as "sub\a.jpg" is resolved under the
            // list's folder, while an absolute line stays as it is, because Path.Combine returns
            // an absolute second part unchanged.
            files = File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0)
                        .Select(l => Path.GetFullPath(Path.Combine(dir, l)))
                        .Where(f => !onlyExisting || File.Exists(f)).ToList();
        }

        public static bool IsFileList(string path)
        {
            // The extension check ignores case, so "photos.LST" also counts as a list.
            return !string.IsNullOrEmpty(path) && File.Exists(path) && string.Equals(Path.GetExtension(path), ".lst", StringComparison.OrdinalIgnoreCase);
        }

        public IEnumerator<string> GetEnumerator()
        {
            return files.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
