namespace PhotoSelector
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using PhotoTools;

    public static class PhotoOps
    {
        public static bool IsJpg(string path)
        {
            return KnownExtensions.JpgExtensions.Contains((Path.GetExtension(path) ?? "").ToUpper());
        }

        /// <summary>
        /// Turns the picture a quarter by its EXIF orientation; returns the new orientation code.
        /// </summary>
        public static int RotateByExif(string path, bool clockwise)
        {
            return EXIFextractor.RotateByExif(path, clockwise ? 1 : -1);
        }

        /// <summary>
        /// The whole picture, decoded at full size into Bgra32 pixels.
        /// </summary>
        public static BitmapSource LoadBitmapImage(string path)
        {
            var img = new BitmapImage();
            img.BeginInit();
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.UriSource = new Uri(path);
            img.EndInit();
            var bgra = new FormatConvertedBitmap(img, PixelFormats.Bgra32, null, 0);
            bgra.Freeze();
            return bgra;
        }

        /// <summary>
        /// Copies file into targetDir; when longSize is above 0 and the picture's long side is
        /// longer, the copy is scaled so that its long side is longSize pixels.
        /// </summary>
        public static void PutInTargetDir(string targetDir, string file, int longSize)
        {
            string dest = Path.Combine(targetDir, Path.GetFileName(file));
            if (longSize > 0)
            {
                using (var src = new Bitmap(file))
                {
                    double scale = (double)longSize / Math.Max(src.Width, src.Height);
                    if (scale < 1)
                    {
                        using (var dst = new Bitmap(Math.Max(1, (int)Math.Round(src.Width * scale)), Math.Max(1, (int)Math.Round(src.Height * scale))))
                        {
                            using (var g = Graphics.FromImage(dst))
                            {
                                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                g.DrawImage(src, 0, 0, dst.Width, dst.Height);
                            }
                            // The tags (orientation among them) go with the copy.
                            foreach (var item in src.PropertyItems)
                            {
                                dst.SetPropertyItem(item);
                            }
                            dst.Save(dest, src.RawFormat);
                        }
                        return;
                    }
                }
            }
            File.Copy(file, dest, true);
        }
    }
}
