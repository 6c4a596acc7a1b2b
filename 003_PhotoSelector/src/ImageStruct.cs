/*
 * Reads an image file into memory, decodes it into a WPF BitmapSource and, when settings ask for
 * it, builds an RGB histogram from a System.Drawing copy. It also collects Exif display lines,
 * orientation and rating. LoadImage does all of this in one pass and reports failure through its
 * return value and ErrorMessage. RefreshExif rebuilds only the Exif part from the stored path and
 * tag option, so it depends on an earlier LoadImage. BuildExifData reads the tags and derives
 * orientation and rating. GenerateExif turns the tags into sorted lines, headed by a size and
 * aspect-ratio line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using CyvaRia;

namespace PhotoSelector
{
    /// <summary>将图片加载为BitmapSource，以及Exif的结构体</summary>
    public class ImageStruct
    {
        /// <summary>
        /// Kept from the last LoadImage or RefreshExif call so the parameterless RefreshExif reuses
        /// the same tag choice.
        /// </summary>
        private MainWindow.TagReadingOptions tagOpt;
        /// <summary>加载器读取的图片路径</summary>
        public string ImgPath { get; private set; }
        /// <summary>BitmapFrame：将文件解码为图像表示形式，但不使用的彩色管理。BitmapSource：所有WPF解码器的内置类</summary>
        public BitmapSource Bmp { get; private set; }
        /// <summary>Exif定向标记的计算结果。0为不旋转，90为顺时针，180为倒置旋转，270为逆时针</summary>
        public int Orientation { get; private set; }
        /// <summary>Exif评价标记的值，0是未评价，1~5</summary>
        public int Rating { get; private set; }
        /// <summary>需要显示的Exif列表</summary>
        public List<string> Exif { get; private set; } = null;
        /// <summary>RGB三通道的histogram</summary>
        public int[] Histogram { get; private set; } = null;
        /// <summary>被读取的图片是否为Jpg格式</summary>
        public bool IsJpg { get; private set; }
        /// <summary>图片是否为全尺寸解码</summary>
        public bool FullDecode { get; private set; }
        /// <summary>是否计算并显示histogram</summary>
        public bool ShowHistogram { get; private set; }
        /// <summary>加载失败时的错误信息</summary>
        public string ErrorMessage { get; private set; }
        /// <summary>是否需要根据Orientation旋转显示</summary>
        public bool NeedsRotation { get { return Orientation != 0 && (IsJpg || Orientation == 180); } }

        /// <summary>
        /// Every LoadImage call on this instance reads file chunks through this one buffer, so two
        /// loads on the same instance cannot overlap.
        /// </summary>
        private readonly byte[] buff = new byte[10 * 1024 * 1024]; // buff大小为10MB
        public ImageStruct() { ErrorMessage = ImgPath = ""; }
        /// <summary>
        /// MemberwiseClone copies references, so the copy points to the same bitmap, list and
        /// array. Later property assignments on either object do not change the other.
        /// </summary>
        public ImageStruct ShallowCopy() => (ImageStruct)MemberwiseClone();

        #region 图片加载逻辑
        /// <summary>加载路径为path的图片，并根据maxImageWidth调整解码方式</summary>
        public bool LoadImage(string path, int maxImageWidth, MainWindow.TagReadingOptions tagOption, bool freeze = false)
        {
            // These are set before the try block, so ImgPath and tagOpt keep the new values even
            // when loading fails.
            ImgPath = path; ErrorMessage = ""; tagOpt = tagOption;

            try
            {
                #region 加载图片
                using (MemoryStream stream = new MemoryStream())
                {
                    #region 分块从硬盘读取图片，并定位流指针到文件开始
                    // The whole file is copied into memory so the file handle is closed before any
                    // decoder touches the data.
                    using (FileStream inStream = new FileStream(ImgPath, FileMode.Open, FileAccess.Read))
                    {
                        int numBytes;
                        while ((numBytes = inStream.Read(buff, 0, buff.Length)) > 0)
                            stream.Write(buff, 0, numBytes);
                    }
                    // Writing leaves the position at the end; without rewinding, the decoders
                    // would read nothing.
                    stream.Seek(0, SeekOrigin.Begin);
                    #endregion

                    this.IsJpg = PhotoOps.IsJpg(path);
                    this.FullDecode = true; // 未调整解码的image默认就是Full
                    // With ShowHistogram on and ShowHistogramJpgOnly on, only JPEGs get a
                    // histogram. With JpgOnly off, every format gets one.
                    this.ShowHistogram = Properties.Settings.Default.ShowHistogram && (IsJpg || !Properties.Settings.Default.ShowHistogramJpgOnly);
                    Bitmap hist = null;

                    // 除非打开Histogram，使用了jpg解码器，否则尽可能使用全解码
                    if (IsJpg || !ShowHistogram)
                    {
                        #region 根据maxImageWidth调整decoder，解码获取图像
                        // This branch runs for every JPEG and for any file without a histogram.
                        // The WIC branch therefore only sees non-JPEG files that need a histogram.
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        // OnLoad decodes the whole stream at EndInit, so the image stays usable
                        // after the MemoryStream is disposed.
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        // If the setting is on and maxImageWidth is 1920, the image is decoded
                        // 1920 pixels wide with its height scaled to match, and FullDecode becomes
                        // false. With 0 or less, the full size is kept.
                        if (Properties.Settings.Default.UseDecodePixelWidth && maxImageWidth > 0)
                        {
                            image.DecodePixelWidth = maxImageWidth;
                            FullDecode = false;
                        }
                        image.StreamSource = stream;
                        image.EndInit();
                        // A frozen BitmapImage can be used from threads other than the one that
                        // created it.
                        if (freeze) image.Freeze();

                        Bmp = image;
                        // The histogram bitmap is decoded again from the same stream, at full
                        // size, independent of DecodePixelWidth, after rewinding it.
                        if (ShowHistogram)
                        {
                            stream.Seek(0, SeekOrigin.Begin);
                            hist = new Bitmap(stream);
                        }
                        #endregion
                    }
                    else // 如果需要processHistogram，并且jpg解码器无法正常工作时，使用略快的WIC解码器
                    {
                        #region 使用WIC解码图像
                        // OnLoad here also lets the frame outlive the stream.
                        BitmapDecoder dec = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                        this.Bmp = dec.Frames[0];

                        using (MemoryStream wicstream = new MemoryStream())
                        {
                            // Re-encoding the WIC frame as BMP gives System.Drawing a format it
                            // can open for the histogram. The bitmap is copied, because one read
                            // from a stream needs that stream for as long as it lives.
                            BmpBitmapEncoder enc = new BmpBitmapEncoder();
                            enc.Frames.Add(dec.Frames[0]);
                            enc.Save(wicstream);
                            wicstream.Seek(0, SeekOrigin.Begin);
                            using (Bitmap b = new Bitmap(wicstream))
                                hist = new Bitmap(b);
                        }

                        // Frames in any other pixel format are drawn onto a new 24bpp RGB bitmap
                        // of the same size, and the old one is disposed. In this branch the
                        // histogram therefore always works on 24bpp data.
                        if (hist.PixelFormat != PixelFormat.Format24bppRgb)
                        {
                            Bitmap b = new Bitmap(hist.Width, hist.Height, PixelFormat.Format24bppRgb);
                            using (Graphics g = Graphics.FromImage(b))
                                g.DrawImage(hist, 0, 0);
                            hist.Dispose(); hist = b;
                        }
                        #endregion
                    }
                    #endregion

                    #region 取histogram
                    // w and h stay 0 when there is no histogram, so GenerateExif falls back to the
                    // Exif width and height tags.
                    int w = 0; int h = 0;
                    if (hist == null) Histogram = null;
                    else
                    {
                        Histogram = BitmapEnumerator.GetHistogram(hist);
                        w = hist.Width; h = hist.Height;
                        hist.Dispose();
                    }
                    #endregion

                    #region 取Exif
                    // This runs inside the try block, so an exception while reading Exif also
                    // makes LoadImage return false, even after a successful decode.
                    this.Exif = BuildExifData(path, tagOption, out int ori, out int r, w, h);
                    this.Orientation = ori; this.Rating = r;
                    #endregion
                }

                return true;
            }
            catch (Exception e)
            {
                // Properties set before the failure, such as IsJpg or Bmp, keep whatever values
                // they had reached.
                ErrorMessage = e.Message; return false;
            }
        }
        #endregion

        #region 只重建Exif List、取Exif数据的方法
        /// <summary>重建Exif List，可以选择display Exif标记</summary>
        public List<string> RefreshExif(MainWindow.TagReadingOptions tagOption)
        {
            tagOpt = tagOption;
            return RefreshExif();
        }
        /// <summary>重建Exif List</summary>
        public List<string> RefreshExif()
        {
            // w and h take their default of 0, so the size line comes only from Exif tags here,
            // never from the decoded bitmap.
            Exif = BuildExifData(ImgPath, tagOpt, out int ori, out int rat);
            Orientation = ori; Rating = rat;
            return Exif;
        }
        public void Unload()
        {
            // Orientation, Rating, IsJpg, FullDecode and ShowHistogram are not reset and keep
            // their last values.
            ImgPath = null; Bmp = null;
            Exif = null; Histogram = null; ErrorMessage = "";
        }
        /// <summary>
        /// This overload skips orientation and rating. With None it still builds a list, because
        /// GenerateExif only tests for All and Basic, so None falls to the SelectedExifTags branch.
        /// </summary>
        public static List<string> BuildExifData(string path, MainWindow.TagReadingOptions tagOpt) => GenerateExif(MainWindow.Exif.FetchExifFrom(path, null, true), tagOpt, 0, 0);
        /// <summary>刷新ImageData中的Exif，解析出Orientation, Rating, width, height的值，并在参数中返回，和Exif List。</summary>
        /// <param name="path">Exif读取的图片</param>
        /// <param name="tagOpt">指定Exif List的展示标记</param>
        /// <param name="ori">定向标记的值（角度，0/90/180/270）</param>
        /// <param name="r">评价标记的值（0为未评价，1~5）</param>
        /// <param name="w">图片宽度</param>
        /// <param name="h">图片高度</param>
        /// <returns>ExifList（只包含可以被Display的tag）</returns>
        public static List<string> BuildExifData(string path, MainWindow.TagReadingOptions tagOpt, out int ori, out int r, int w = 0, int h = 0)
        {
            var dic = MainWindow.Exif.FetchExifFrom(path, null, true);
            // The orientation key name comes from settings. A missing tag gives 0.
            ori = dic.ContainsKey(Properties.Settings.Default.ExifOrientation) ? ExifToolWrapper.OrientationString2Deg(dic[Properties.Settings.Default.ExifOrientation]) : 0;
            // r is the TryParse target and then reassigned. A missing or non-numeric Rating gives
            // 0, and "3" gives 3.
            r = dic.ContainsKey("Rating") && Int32.TryParse(dic["Rating"], out r) ? r : 0;
            // Orientation and rating are filled even for None; only the list is skipped.
            if (tagOpt == MainWindow.TagReadingOptions.None) return null;
            else return GenerateExif(dic, tagOpt, w, h);
        }
        private static List<string> GenerateExif(Dictionary<string, string> d, MainWindow.TagReadingOptions tagOpt, int w, int h)
        {
            List<string> lines;
            // All keeps every tag, empty values included, sorted by key. Other options drop empty
            // values and keep only keys found in the setting list.
            if (tagOpt == MainWindow.TagReadingOptions.All) lines = d.OrderBy(x => x.Key).Select(x => $"{x.Key}: {x.Value}").ToList();
            else
            {
                // Basic uses BasicExifTags; any other option uses SelectedExifTags.
                var taglist = tagOpt == MainWindow.TagReadingOptions.Basic ? Properties.Settings.Default.BasicExifTags : Properties.Settings.Default.SelectedExifTags;
                lines = d.Where(x => !string.IsNullOrEmpty(x.Value) && taglist.Contains(x.Key)).OrderBy(x => x.Key).Select(x => $"{x.Key}: {x.Value}").ToList();
            }

            // A failed TryParse sets its out value to 0, which leaves the size line out.
            if (w == 0 || h == 0)
            {
                if (d.ContainsKey(Properties.Settings.Default.ExifImageWidth) && d.ContainsKey(Properties.Settings.Default.ExifImageHeight))
                { Int32.TryParse(d[Properties.Settings.Default.ExifImageWidth], out w); Int32.TryParse(d[Properties.Settings.Default.ExifImageHeight], out h); }
            } // 如果w * h没有传入值，查询元数据获取宽高
            // For 6000 x 4000, this gives 24.0MP and a ratio of 1.5, so "6000 x 4000 (24.0MP,
            // 3:2)" becomes the first line.
            if (w > 0 && h > 0) lines.Insert(0, $"{w} x {h} ({Math.Round(w * h / 1000000.0, 1):F1}MP, {CalcImageRatio(w, h)})");
            return lines;
        }
        /// <summary>根据长和宽计算比例</summary>
        static string CalcImageRatio(int width, int height)
        {
            // raw is the long side over the short side, so portrait and landscape match the same
            // ranges. For example, 3000x4000 yields "4:3". The bounds are exclusive: exactly 1.4,
            // or anything between 1.6 and 1.7, falls to the GCD case. For example, 1000x1650 has
            // raw 1.65 and GCD 50, giving "20:33".
            string curr; double raw = width >= height ? (double)width / height : (double)height / width;
            if (raw > 1.25 && raw < 1.4) curr = "4:3";
            else if (raw > 1.4 && raw < 1.6) curr = "3:2";
            else if (raw > 1.7 && raw < 1.85) curr = "16:9";
            else
            {
                // The GCD path keeps width first, so 1024x1024 gives "1:1" and a portrait image
                // keeps its height as the second number.
                int c = Rational.GCD(width, height);
                curr = $"{width / c}:{height / c}";
            }
            return curr;
        }
        #endregion
    }
}
