/*
 * Builds a thumbnail and a rotation angle for one image file with WPF imaging. It uses the
 * thumbnail embedded in the file when there is one; otherwise it decodes the whole image at a
 * fixed width. It reads the orientation from the metadata and converts it to degrees with
 * EXIFextractor.OrientationPos2Deg.
 */
namespace PhotoTools
{
    using System.IO;
    using System.Windows.Media.Imaging;
    using PhotoSelector;
    using PhotoSelector.Properties;

    public class PhotoThumbnail
    {
        /// <summary>
        /// The width a thumbnail is decoded at when the file has no embedded one.
        /// </summary>
        public static int ThumbnailWidth = 160;

        public string Source { get; private set; }

        public int Rotation { get; private set; } //0,90,180, 270 degrees clockwise

        public BitmapSource Thumbnail { get; private set; }

        public PhotoThumbnail(string path)
        {
            Source = path;
            // The frame reads from a copy in memory, so it holds no handle on the file.
            BitmapFrame frame = BitmapFrame.Create(new MemoryStream(File.ReadAllBytes(path)));
            Thumbnail = frame.Thumbnail;
            // No embedded thumbnail: the image is decoded from a second in-memory copy instead.
            if(Thumbnail == null)
            {
                using (MemoryStream eachImageMs = new MemoryStream(File.ReadAllBytes(path)))
                {
                    var localbitimage = new BitmapImage();
                    localbitimage.BeginInit();
                    // OnLoad decodes the pixels during EndInit, so the stream can be disposed when
                    // the using block ends.
                    localbitimage.CacheOption = BitmapCacheOption.OnLoad;
                    // Only the width is set, so the height follows the aspect ratio.
                    localbitimage.DecodePixelWidth = ThumbnailWidth;
                    localbitimage.StreamSource = eachImageMs;
                    localbitimage.EndInit();
                    Thumbnail = localbitimage;
                }
            }

            Rotation = 0;
            var metadata = (BitmapMetadata) frame.Metadata;
            if (metadata != null)
            {
                // Queries the orientation tag inside the EXIF directory of the APP1 segment. The
                // tag id comes from settings.
                object exifObj = metadata.GetQuery("/app1/ifd/exif:{uint=" + Settings.Default.OrientationId + "}");
                int exifint;
                // A missing or non-numeric value leaves the rotation at 0.
                if (exifObj != null && int.TryParse(exifObj.ToString(), out exifint))
                {
                    Rotation = EXIFextractor.OrientationPos2Deg(exifint);
                }
            }
        }

        public override string ToString()
        {
            return Source;
        }
    }
}
