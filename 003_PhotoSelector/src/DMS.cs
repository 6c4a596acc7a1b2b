namespace PhotoSelector
{
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;

    /// <summary>
    /// GPS Lat/Long values are specified in one of two formats: 35 deg 8.54 min,   or 35 8 30.21 
    /// </summary>
    class DMS
    {
        public int D { get; set; }
        public int M { get; set; }
        public double S { get; set; }

        public static DMS FromDouble(double d)
        {
            // Truncation splits off the fraction, e.g. 35.5 gives 35 degrees, 30 minutes and 0
            // seconds. A negative input gives negative parts.
            var result = new DMS {D = (int) Math.Truncate(d)};
            double fractPartDeg = (d - result.D)*60;
            result.M = (int)Math.Truncate(fractPartDeg);
            result.S = (fractPartDeg - result.M)*60;
            return result;
        }

        public static  bool TryParse(string str, out DMS dms)
        {
            dms = new DMS();
            // Any single non-digit separates the three numbers. The seconds part may use a comma
            // or a dot, whatever the culture.
            var r = new Regex(@"\s*(\d+)\D(\d+)\D([\d,.]+)");
            Match m = r.Match(str);
            if (!m.Success)
            {
                return false;
            }
            int degrees;
            int minutes;
            double seconds;
            if (!int.TryParse(m.Groups[1].Value, out degrees) || !int.TryParse(m.Groups[2].Value, out minutes) ||
                !double.TryParse(m.Groups[3].Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
            {
                return false;
            }
            dms.D = degrees;
            dms.M = minutes;
            dms.S = seconds;
            return true;
        }

        public double ToDouble()
        {
            return D + M / 60.0d + S /3600;
        }

        public override string ToString()
        {
            // ExifTool reads the seconds only with a dot
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2:0.00}", D, M, S);
        }

    }
}
