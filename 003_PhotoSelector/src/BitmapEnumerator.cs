namespace PhotoSelector
{
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;

    public static class BitmapEnumerator
    {
        /// <summary>
        /// Counts the R, G and B values of a 24bpp RGB bitmap together: element v is the number
        /// of channel values equal to v.
        /// </summary>
        public static int[] GetHistogram(Bitmap bmp)
        {
            var hist = new int[256];
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                var row = new byte[bmp.Width * 3];
                for (int y = 0; y < bmp.Height; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                    foreach (byte b in row)
                    {
                        hist[b]++;
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(data);
            }
            return hist;
        }
    }
}
