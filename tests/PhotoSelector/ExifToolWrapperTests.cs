/*
 * Exercises ExifToolWrapper on a real JPEG. Each test gets a fresh temp folder and a blank 64×48
 * picture whose name holds a space and ä; the wrapper is started in the constructor and disposed
 * along with the folder afterwards. The tests write tags the way the program does and read them
 * back through FetchExifFrom, GetCreationTime, GpsPos and DMS. They also check failures,
 * concurrent calls and orientation texts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PhotoSelector;
using Xunit;

namespace Tests.PhotoSelector
{
    public class ExifToolWrapperTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string jpg;
        private readonly ExifToolWrapper exif = new ExifToolWrapper();

        public ExifToolWrapperTests()
        {
            Directory.CreateDirectory(dir);
            jpg = Path.Combine(dir, "photo ä.jpg");
            using (var bmp = new Bitmap(64, 48))
            {
                bmp.Save(jpg, ImageFormat.Jpeg);
            }
            // Start runs before any test, and Dispose stops the wrapper before the folder is
            // deleted.
            exif.Start();
        }

        public void Dispose()
        {
            exif.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void RotatesAPictureWithoutOrientationFromNormal()
        {
            // Each pass gets a new picture, so the first rotation does not carry into the second;
            // clockwise is expected to yield orientation 6 and counter-clockwise 8.
            foreach (var (clockwise, orientation) in new[] { (true, 6), (false, 8) })
            {
                using (var bmp = new Bitmap(64, 48))
                {
                    bmp.Save(jpg, ImageFormat.Jpeg);
                }
                // Some tag, as a camera writes: a picture without any can't take one
                Assert.True(exif.SetExifInto(jpg, "Artist", "Someone", true));
                Assert.Equal(orientation, PhotoOps.RotateByExif(jpg, clockwise));
            }
        }

        [Fact]
        public void WritesAndReadsTagsAsTheProgramUsesThem()
        {
            // the tags as the rating and EditExif write them
            Assert.True(exif.SetExifInto(jpg, "Rating", "3", true));
            Assert.True(exif.SetExifInto(jpg, new Dictionary<string, string>
            {
                ["GPSLatitude"] = "45 7 24.38", ["GPSLatitudeRef"] = "N",
                ["GPSLongitude"] = "12 44 45.60", ["GPSLongitudeRef"] = "W",
                ["DateTimeOriginal"] = "2020:05:06 07:08:09", ["Orientation"] = "Rotate 270 CW"
            }, true));
            // The call must leave no copy with ExifTool's _original suffix beside the photo.
            Assert.False(File.Exists(jpg + "_original"));

            // null asks for every tag; the keys are printed names such as "Image Width", not the
            // tag names that were written.
            var d = exif.FetchExifFrom(jpg, null, true);
            Assert.Equal("3", d["Rating"]);
            Assert.Equal("64", d["Image Width"]);
            // The orientation written as the text "Rotate 270 CW" reads back as 270 degrees.
            Assert.Equal(270, ExifToolWrapper.OrientationString2Deg(d["Orientation"]));
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), exif.GetCreationTime(jpg));

            var gp = new GpsPos();
            Assert.True(gp.TryExtractFromExifDict(d));
            Assert.Equal("N", gp.LatRef);
            Assert.Equal("W", gp.LongRef);
            // DMS values become decimal degrees: 45 + 7/60 + 24.38/3600 ≈ 45.123439, and 12 +
            // 44/60 + 45.6/3600 = 12.746. The W stays in LongRef while Long stays positive, and
            // both are compared to 6 decimals.
            Assert.Equal(45 + 7 / 60.0 + 24.38 / 3600, gp.Lat, 6);
            Assert.Equal(12 + 44 / 60.0 + 45.6 / 3600, gp.Long, 6);

            // only the tags asked for; an empty value deletes a tag
            Assert.Equal(new[] { "Rating" }, exif.FetchExifFrom(jpg, new[] { "Rating" }, true).Keys);
            Assert.True(exif.SetExifInto(jpg, "GPSLatitude", "", true));
            Assert.False(new GpsPos().TryExtractFromExifDict(exif.FetchExifFrom(jpg, null, true)));
        }

        // EditExif reads the seconds ExifTool prints and writes them back, in any culture
        [Fact]
        public void DmsSecondsTakeACommaOrADotAndAreWrittenWithADot()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so any culture-bound parsing or
            // formatting would show here; the old culture is restored in finally for the rest of
            // the thread's work.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.True(DMS.TryParse("45 7 24.38", out var dms));
                Assert.Equal(24.38, dms.S, 6);
                Assert.True(DMS.TryParse("45 7 24,38", out dms));
                Assert.Equal(24.38, dms.S, 6);
                Assert.Equal("45 7 24.38", dms.ToString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ReportsFailuresAndServesThreadsOneAtATime()
        {
            string missing = Path.Combine(dir, "missing.jpg");
            // A missing file makes SetExifInto return false and FetchExifFrom return an empty
            // dictionary, without an exception.
            Assert.False(exif.SetExifInto(missing, "Rating", "1", true));
            Assert.Empty(exif.FetchExifFrom(missing, null, true));
            // The fresh picture has no DateTimeOriginal, so GetCreationTime yields null.
            Assert.Null(exif.GetCreationTime(jpg));

            // the UI thread and ImageCache's task call at once
            Assert.True(exif.SetExifInto(jpg, "Rating", "4", true));
            var ratings = new string[20];
            // Twenty reads at once must each get this file's rating, so answers from the one
            // wrapper are not mixed up between callers.
            Parallel.For(0, ratings.Length, i => ratings[i] = exif.FetchExifFrom(jpg, null, true)["Rating"]);
            Assert.All(ratings, r => Assert.Equal("4", r));
        }

        [Fact]
        public void TurnsPrintedOrientationsIntoDegrees()
        {
            Assert.Equal(0, ExifToolWrapper.OrientationString2Deg("Horizontal (normal)"));
            Assert.Equal(90, ExifToolWrapper.OrientationString2Deg("Rotate 90 CW"));
            Assert.Equal(180, ExifToolWrapper.OrientationString2Deg("Rotate 180"));
            // A null orientation counts as 0 degrees.
            Assert.Equal(0, ExifToolWrapper.OrientationString2Deg(null));
        }
    }
}
