/*
 * Tests file helpers from PhotoSelector, PhotoTools and WpfTools on a temp folder holding the
 * empty files b.JPG, a.jpg, c.png and sub/d.jpeg. They cover reading .lst file lists, filtering by
 * extension, file-name checks, command-line parsing, resizing into a target folder and a byte
 * histogram of a bitmap. The folder is made in the constructor and deleted with its contents in
 * Dispose, so each test starts from the same files.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using PhotoSelector;
using PhotoTools;
using WpfTools;
using Xunit;

namespace Tests.PhotoSelector
{
    public class FileToolsTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public FileToolsTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            foreach (string f in new[] { "b.JPG", "a.jpg", "c.png", "sub/d.jpeg" })
            {
                File.WriteAllText(Path.Combine(dir, f), "");
            }
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FileListReadsTheListedPaths()
        {
            string lst = Path.Combine(dir, "sub", "photos.lst");
            string absolute = Path.Combine(dir, "a.jpg");
            // The list mixes a name relative to the list's own folder, a blank line, an absolute
            // path padded with spaces and ending in \r\n, and a file that doesn't exist.
            File.WriteAllText(lst, "d.jpeg\n\n  " + absolute + "  \r\nmissing.jpg\n");

            // With true only existing files are kept, in list order, with d.jpeg resolved against
            // sub; with false the missing file stays too, which gives 3.
            Assert.Equal(new[] { Path.Combine(dir, "sub", "d.jpeg"), absolute }, new FileList(lst, true));
            Assert.Equal(3, new FileList(lst, false).Count());
            Assert.True(FileList.IsFileList(lst));
            Assert.False(FileList.IsFileList(Path.Combine(dir, "a.jpg")));
            // A .lst name alone is not enough: a file that doesn't exist is not a list.
            Assert.False(FileList.IsFileList(Path.Combine(dir, "none.lst")));
        }

        [Fact]
        public void EnumeratesFilesOfTheSelectedExtensionsByName()
        {
            var ext = new StringCollection { ".JPG", ".JPEG" };
            // Extensions match regardless of case, c.png is left out and results come in name
            // order; the second call also searches sub.
            Assert.Equal(new[] { "a.jpg", "b.JPG" }, dir.EnumerateFiles(ext).Select(Path.GetFileName));
            Assert.Equal(new[] { "a.jpg", "b.JPG", "d.jpeg" }, dir.EnumerateFiles(ext, true).Select(Path.GetFileName));

            Assert.True("20200506-070809.jpg".IsValidFilename());
            Assert.False("a/b.jpg".IsValidFilename());
            Assert.False(" ".IsValidFilename());
        }

        [Fact]
        public void ParsesTheCommandLine()
        {
            // The quoted program path with its space is skipped, "ss" is found without its dash,
            // and the first quoted argument is taken over "other".
            var args = new CommandLineParser("\"/opt/Photo Selector/PhotoSelector.exe\" -ss \"/home/me/My Pictures\" other");
            Assert.True(args.HasFlag("ss"));
            Assert.False(args.HasFlag("x"));
            Assert.Equal("/home/me/My Pictures", args.Argument);
            // Flags match regardless of case and may start with a slash; with no argument after
            // the flag, Argument is null.
            Assert.True(new CommandLineParser(@"C:\PhotoSelector.exe /SS").HasFlag("ss"));
            Assert.Null(new CommandLineParser(@"C:\PhotoSelector.exe /ss").Argument);
        }

        [Fact]
        public void PutsPhotosInTheTargetDirectory()
        {
            Assert.True(PhotoOps.IsJpg("x.JPEG"));
            Assert.False(PhotoOps.IsJpg("x.png"));

            string src = Path.Combine(dir, "photo.jpg");
            using (var bmp = new Bitmap(64, 48))
            {
                bmp.Save(src, ImageFormat.Jpeg);
            }
            string target = Path.Combine(dir, "sub");
            PhotoOps.PutInTargetDir(target, src, 32);
            using (var copy = new Bitmap(Path.Combine(target, "photo.jpg")))
            {
                // Fitting 64×48 to 32 halves both sides, which keeps the 4:3 shape.
                Assert.Equal(new Size(32, 24), copy.Size);
                Assert.Equal(ImageFormat.Jpeg, copy.RawFormat);
            }
            // Not enlarged: a picture within the size is copied unchanged
            PhotoOps.PutInTargetDir(target, src, 100);
            Assert.Equal(File.ReadAllBytes(src), File.ReadAllBytes(Path.Combine(target, "photo.jpg")));
        }

        [Fact]
        public void CountsTheChannelValuesOfABitmapTogether()
        {
            // 3 pixels a row: 9 bytes of a 12-byte stride, the padding is not counted
            using (var bmp = new Bitmap(3, 2, PixelFormat.Format24bppRgb))
            {
                for (int x = 0; x < 3; x++)
                {
                    bmp.SetPixel(x, 0, Color.FromArgb(10, 20, 30));
                    bmp.SetPixel(x, 1, Color.FromArgb(10, 10, 255));
                }
                // Every channel byte counts in the same 256 bins. Row 0 adds 3 each to bins 10, 20
                // and 30, and row 1 adds six to bin 10 and three to bin 255. So bin 10 holds 9,
                // and the total of 18 is 6 pixels times 3 channels.
                int[] hist = BitmapEnumerator.GetHistogram(bmp);
                Assert.Equal(256, hist.Length);
                Assert.Equal(9, hist[10]);
                Assert.Equal(3, hist[20]);
                Assert.Equal(3, hist[255]);
                Assert.Equal(18, hist.Sum());
            }
        }
    }
}
