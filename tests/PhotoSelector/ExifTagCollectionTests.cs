/*
 * Loads the EXIF.xml and GPS.xml tables shipped in the Exif folder beside the test assembly. It
 * checks lookups by tag id and by name, and from a tag's value to its text.
 */
using System.IO;
using PhotoSelector;
using Xunit;

namespace Tests.PhotoSelector
{
    public class ExifTagCollectionTests
    {
        [Fact]
        public void ReadsTheShippedTables()
        {
            string dir = Path.Combine(Path.GetDirectoryName(typeof(ExifTagCollectionTests).Assembly.Location), "Exif");
            var exif = new ExifTagCollection(Path.Combine(dir, "EXIF.xml"));
            ExifTag orientation = exif.Get(274);
            Assert.Equal("Orientation", orientation.Format);
            Assert.True(orientation.IsSameType((int)ExifDataTypes.UnsignedShort));
            Assert.Equal("Rotate 90 CW", orientation.Get(6));
            Assert.Equal(36867, exif.GetIdByName("DateTimeOriginal"));

            var gps = new ExifTagCollection(Path.Combine(dir, "GPS.xml"));
            // .Value takes the id out of GetIdByName's result before the lookup.
            Assert.Equal("3val", gps.Get(gps.GetIdByName("GPSLatitude").Value).Format);
            Assert.Equal("South", gps.Get(1).Get("s"));
        }
    }
}
