namespace PhotoTools
{
    using System.Collections.Generic;

    /// <summary>
    /// File extensions, upper case with the dot as in the SelectedExtensions setting.
    /// </summary>
    public static class KnownExtensions
    {
        public static readonly List<string> JpgExtensions = new List<string> { ".JPG", ".JPEG" };

        /// <summary>
        /// The image formats the program can show.
        /// </summary>
        public static readonly List<string> ImageExtensions = new List<string> { ".JPG", ".JPEG", ".PNG", ".BMP", ".GIF", ".TIF", ".TIFF" };
    }
}
