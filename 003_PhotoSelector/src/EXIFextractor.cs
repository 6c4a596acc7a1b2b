/*
 * Reads the EXIF and GPS property items of a GDI+ Bitmap and turns each into display text, using
 * tag definitions loaded from XML files beside the executable. The text goes into a dictionary
 * keyed by tag name, which the class enumerates and indexes. ExtractTags walks the items,
 * GetCrtTag picks a definition, the read option filters it, and DecodeTag converts the raw bytes
 * by data type and by the definition's Format. A maker-note item is parsed as a nested tag
 * directory, and each of its entries is decoded by calling DecodeTag again. setTag writes an item
 * back and refreshes the dictionary, and the static helpers change a file's orientation by saving
 * to a temp file and replacing the original.
 */
namespace PhotoSelector
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Text;
    using CyvaRia;
    using Microsoft.VisualBasic.FileIO;
    using Properties;

    /// <summary>
    /// The bitmap belongs to this object only when a path or stream constructor created it, and
    /// only then does Dispose release it.
    /// </summary>
    public class EXIFextractor : IEnumerable<KeyValuePair<string, string>>, IDisposable
    {
        /// <summary>
        /// Suffix added to every name decoded from maker notes, so a maker-note value and an EXIF
        /// value with the same name can coexist. Unless the option is All, the maker-note value
        /// wins: ExtractTags skips the EXIF name and DecodeTag removes it.
        /// </summary>
        public const string MakerNoteSign = " ©";

        /// <summary>
        /// Holds EXIF.xml, GPS.xml and one definition file per maker-note header, named by the
        /// upper-cased header.
        /// </summary>
        public static readonly string XmlDir = Path.Combine(Misc.ExeDirectory, "Exif");

        /// <summary>
        /// Loaded once per process when the type is first used, and shared by all instances.
        /// </summary>
        private static readonly ExifTagCollection exifTags = new ExifTagCollection(Path.Combine(XmlDir, "EXIF.xml"));
        private static readonly ExifTagCollection gpsTags = new ExifTagCollection(Path.Combine(XmlDir, "GPS.xml"));

        /// <summary>
        /// Options with Selection keep only definitions whose Selection is "1". The MakerNotes
        /// options keep only the maker-note tag. Exif and ExifSelection drop it. Only All keeps an
        /// EXIF value beside a maker-note value of the same name.
        /// </summary>
        public enum TagReadingOptions
        {
            /// <summary>
            /// With None, the constructor reads only the orientation item and stores no properties.
            /// </summary>
            None,
            ExifSelection,
            MakerNotesSelection,
            AllSelection,
            Exif,
            MakerNotes,
            All
        }

        // option for loading tag info, all, makernotes, etc...
        private TagReadingOptions readOpt = TagReadingOptions.AllSelection;

        private readonly Bitmap bmp;

        /// <summary>
        /// Set by the path and stream constructors. Dispose clears it, so a second Dispose does
        /// nothing.
        /// </summary>
        private bool mustDispose;

        /// <summary>
        /// Parsed maker-note definitions keyed by upper-case header, so a re-extraction reuses them
        /// instead of reloading the XML.
        /// </summary>
        private readonly Dictionary<string, MakerNotes> makerTagMap = new Dictionary<string, MakerNotes>();

        /// <summary>
        /// Decoded text keyed by tag name. Maker-note names carry MakerNoteSign.
        /// </summary>
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        /// <summary>
        /// Captures the leading run of word characters in a maker-note header. The alternative "$"
        /// lets the pattern match even when the header starts with something else.
        /// </summary>
        private readonly CyvaRia.RegexCaptures headerExtractor = new CyvaRia.RegexCaptures("^(\\w+)\\s*|$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        /// <summary>
        /// Changing the option clears the dictionary and decodes every item again. Assigning the
        /// current value does nothing.
        /// </summary>
        public TagReadingOptions TagReadOption
        {
            get { return readOpt; }
            set
            {
                if (readOpt == value)
                {
                    return;
                }
                readOpt = value;
                ExtractTags();
            }
        }

        public Bitmap Bitmap { get { return bmp; } }
        /// <summary>
        /// Raw EXIF orientation value. It stays 0 when no orientation item was decoded.
        /// </summary>
        public int Orientation { get; private set; }

        /// <summary>
        /// Set only when a tag with Format "DateTimeOriginal" parses as "yyyy:MM:dd HH:mm:ss".
        /// Otherwise it keeps the default DateTime.
        /// </summary>
        public DateTime DateTaken { get; private set; }

        /// <summary>
        /// EXIF tag id of Orientation (0x0112).
        /// </summary>
        public static int OrientationId = 274;

        /// <summary>
        /// Orientation values in order of successive 90° clockwise turns: 1 is 0°, 6 is 90°, 3 is
        /// 180° and 8 is 270°. RotateByExif steps around this ring, and OrientationPos2Deg gives
        /// the same degrees.
        /// </summary>
        public static int[] OrientationPositions = { 1, 6, 3, 8 };

        /// <summary>
        /// This constructor does not take ownership of the bitmap. With None it reads the
        /// orientation from the raw two-byte item, little-endian, without any tag definitions.
        /// </summary>
        public EXIFextractor(Bitmap bitmap, TagReadingOptions readOpt = TagReadingOptions.AllSelection)
        {
            bmp = bitmap;
            this.readOpt = readOpt;
            if (readOpt == TagReadingOptions.None)
            {
                // FirstOrDefault gives null when no item has the orientation id, so Orientation
                // stays 0.
                byte[] value = bmp.PropertyItems.Where(p => p.Id == OrientationId).Select(p => p.Value).FirstOrDefault();
                if (value != null && value.Length == 2)
                {
                    Orientation = (int)convertToInt16U(value);
                }
            }
            else
            {
                ExtractTags();
            }
        }

        public EXIFextractor(string path, TagReadingOptions readOpt = TagReadingOptions.AllSelection)
            : this(new Bitmap(path), readOpt)
        {
            mustDispose = true;
        }

        public EXIFextractor(Stream stream, TagReadingOptions readOpt = TagReadingOptions.AllSelection)
            : this(new Bitmap(stream), readOpt)
        {
            mustDispose = true;
        }

        /// <summary>
        /// Rebuilds the dictionary from scratch. Items with no definition, items the option filters
        /// out, items that fail to decode and items whose text is empty are all skipped.
        /// </summary>
        private void ExtractTags()
        {
            properties.Clear();

            foreach (PropertyItem propertyItem in bmp.PropertyItems)
            {
                ExifTag crtTag = GetCrtTag(propertyItem);
                if (crtTag == null)
                {
                    continue;
                }
                // Filter by read option. Options without a case here keep every tag.
                switch (readOpt)
                {
                    case TagReadingOptions.MakerNotesSelection:
                    case TagReadingOptions.MakerNotes:
                        if (crtTag.Format != "MakerNote")
                        {
                            continue;
                        }
                        break;
                    case TagReadingOptions.ExifSelection:
                        if (crtTag.Selection != "1")
                        {
                            continue;
                        }
                        if (crtTag.Format == "MakerNote")
                        {
                            continue;
                        }
                        break;
                    case TagReadingOptions.Exif:
                        if (crtTag.Format == "MakerNote")
                        {
                            continue;
                        }
                        break;
                    case TagReadingOptions.AllSelection:
                        if (crtTag.Selection != "1")
                        {
                            continue;
                        }
                        break;
                }

                string str;
                try
                {
                    // A failure in one item is logged and skips only that item.
                    str = DecodeTag((ExifPropertyItem)propertyItem, crtTag);
                }
                catch (System.Exception e)
                {
                    Alerts.Log(e);
                    continue;
                }

                // Empty text covers unsupported float types, a GPS triple that failed to decode,
                // and the maker-note tag itself, whose entries DecodeTag has already stored.
                if (string.IsNullOrEmpty(str))
                {
                    continue;
                }

                // Drops the EXIF value when a maker-note value of the same name is already stored,
                // unless the option is All.
                if (readOpt != TagReadingOptions.All && properties.ContainsKey(crtTag.Name + MakerNoteSign))
                {
                    continue;
                }

                properties.Add(crtTag.Name, str);
            }
        }

        /// <summary>
        /// Looks the id up in both definition sets. When both define it, the GPS definition is used
        /// only if the item's data type matches it, otherwise the EXIF one. When only one defines
        /// it, that one is used, and null means no definition.
        /// </summary>
        private static ExifTag GetCrtTag(PropertyItem p)
        {
            ExifTag exifTag = exifTags.Get(p.Id);
            ExifTag gpsTag = gpsTags.Get(p.Id);
            if (exifTag != null && gpsTag != null)
            {
                // both are exist so select the suitable one
                if (!gpsTag.IsSameType(p.Type))
                {
                    return exifTag;
                }
                return gpsTag;
            }
            return exifTag ?? gpsTag;
        }

        /// <summary>
        /// Builds text from raw bytes according to the item's data type, then the definition's
        /// Format, then its value table where one exists. isSmallIndian picks the byte order: true
        /// by default, and maker-note entries pass their own. Decoding can set DateTaken and
        /// Orientation as a side effect. For a maker-note item it adds the entries to properties
        /// directly and returns "".
        /// </summary>
        private string DecodeTag(ExifPropertyItem p, ExifTag crtTag, bool isSmallIndian = true)
        {
            string str = "";
            switch ((ExifDataTypes) p.Type)
            {
                case ExifDataTypes.UnsignedByte:
                case ExifDataTypes.SignedByte:
                    // A single byte is looked up in the value table. Several bytes are joined as
                    // decimal numbers with no separator, so the bytes 2,2,0,0 give "2200".
                    if (p.Len == 1)
                    {
                        str = crtTag.Exists(p.Value[0]) ? crtTag.Get(p.Value[0]) : p.Value[0].ToString();
                    }
                    else
                    {
                        var sb = new StringBuilder();
                        for (int k = 0; k < p.Len; k++)
                        {
                            sb.Append(p.Value[k]);
                        }
                        str = sb.ToString();
                    }
                    break;
                case ExifDataTypes.AsciiStrings:
                    // NUL terminators and padding become spaces and are trimmed away.
                    str = Encoding.ASCII.GetString(p.Value).Replace('\0', ' ').Trim();
                    DateTime dateTime;
                    if (crtTag.Format == "DateTimeOriginal" && DateTime.TryParseExact(str, "yyyy:MM:dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out dateTime))
                    {
                        DateTaken = dateTime;
                    }
                    if (crtTag.Exists(str))
                    {
                        str = crtTag.Get(str);
                    }
                    break;
                case ExifDataTypes.UnsignedShort:
                    // Len counts bytes, so 2 means a single short.
                    if (p.Len == 2)
                    {
                        uint i = convertToInt16U(p.Value, isSmallIndian);
                        if (crtTag.Format == "Orientation")
                        {
                            Orientation = (int)i;
                        }
                        str = crtTag.Exists(i) ? crtTag.Get(i) : i.ToString();
                    }
                    else if (p.Len == 4 && crtTag.Format == "ForceOneNumber")
                    {
                        str = convertToInt32U(p.Value, isSmallIndian).ToString();
                    }
                    else
                    {
                        // Each pair of bytes is printed as a number followed by a space.
                        // Little-endian, the bytes 1,0,2,0 give "1 2 ".
                        var sb = new StringBuilder();
                        for (int j = 0; j < p.Len; j += 2)
                        {
                            sb.AppendFormat("{0} ", convertToInt16U(new byte[] { p.Value[j], p.Value[j + 1] }, isSmallIndian));
                        }
                        str = sb.ToString();
                    }
                    break;
                case ExifDataTypes.UnsignedLong:
                    {

                        // convertToInt32U returns 0 unless exactly four bytes are passed.
                        uint i = convertToInt32U(p.Value, isSmallIndian);
                        str = crtTag.Exists(i) ? crtTag.Get(i) : i.ToString();
                    }
                    break;
                case ExifDataTypes.UnsignedRational:
                    // Twenty-four bytes are three rationals, taken as degrees, minutes and
                    // seconds. If GpsPos cannot decode them, str stays "" and the tag is dropped.
                    if (crtTag.Format == "3val" && p.Len == 24)
                    {
                        DMS dms;
                        if (GpsPos.TryDecodeExif(p.Value, out dms))
                        {
                            str = dms.ToString();
                        }
                    }
                    else
                    {
                        // The first half of the bytes is the numerator and the second half the
                        // denominator. For one 8-byte rational each half is a 4-byte value.
                        var numerator = new byte[p.Len / 2];
                        var denominator = new byte[p.Len / 2];
                        Array.Copy(p.Value, 0, numerator, 0, p.Len / 2);
                        Array.Copy(p.Value, p.Len / 2, denominator, 0, p.Len / 2);
                        var r = new Rational(convertToInt32U(numerator, isSmallIndian), convertToInt32U(denominator, isSmallIndian));
                        // The value is an APEX aperture, and the f-number is √2 raised to it. For
                        // example, 4 gives √2⁴ = 4, so the text is "F/4".
                        if (crtTag.Format == "Fcalc")
                        {
                            str = "F/" + Math.Round(Math.Pow(Math.Sqrt(2), r.ToDouble()), 2);
                        }
                        else if (crtTag.Format == "Fdouble")
                        {
                            // The rational is the f-number itself: 28/10 reduces to 14/5 and
                            // prints as "F/2.8".
                            str = "F/" + r.ToDouble();
                        }
                        else if (crtTag.Format == "double")
                        {
                            str = r.ToDouble().ToString();
                        }
                        else
                        {
                            // Prints the reduced fraction, so 10/1000 becomes "1/100".
                            str = r.ToString();
                        }
                    }
                    break;
                case ExifDataTypes.Undefined:
                    // A maker note is a tag directory of 12-byte entries: 2-byte id, 2-byte type,
                    // 4-byte count, and 4 bytes holding the value or an offset to it.
                    if (crtTag.Format == "MakerNote")
                    {

                        // At least 12 bytes are needed to read the header that names the maker.
                        if (p.Len >= 12)
                        {
                            string header = Encoding.ASCII.GetString(p.Value, 0, 12).Replace('\0', ' ').Trim();
                            if (!string.IsNullOrEmpty(header))
                            {

                                // The first word of the header, upper-cased, chooses the
                                // definition file. When nothing is captured, "CANON" is used.
                                List<string> matched = headerExtractor.Match(header);
                                if (matched == null || matched.Count == 0)
                                {
                                    header = "CANON";
                                }
                                else
                                {
                                    header = headerExtractor[0].ToUpper();
                                }
                                MakerNotes makerNotes;
                                if (makerTagMap.ContainsKey(header))
                                {
                                    makerNotes = makerTagMap[header];
                                }
                                else
                                {
                                    string xmlPath = Path.Combine(XmlDir, header + ".xml");
                                    // With no definition file, the switch ends with str empty, so
                                    // the maker notes are ignored.
                                    if (!File.Exists(xmlPath))
                                    {
                                        break;
                                    }
                                    makerNotes = new MakerNotes(xmlPath);
                                    makerTagMap[header] = makerNotes;
                                }
                                // Entries start after the maker-specific header length and advance
                                // 12 bytes at a time. A trailing partial entry makes an index
                                // throw, and the catch below logs it.
                                for (int j = makerNotes.HeaderLength; j < p.Len; j += 12)
                                {

                                    try
                                    {
                                        var entry = new ExifPropertyItem
                                        {
                                            Id = (int)convertToInt16U(new[] { p.Value[j], p.Value[j + 1] }, makerNotes.IsSmallIndian),
                                            Type = (short)convertToInt16U(new[] { p.Value[j + 2], p.Value[j + 3] }, makerNotes.IsSmallIndian)
                                        };
                                        // An entry whose id and type are both zero ends the
                                        // directory.
                                        if (entry.Id == 0 && entry.Type == 0)
                                        {
                                            break;
                                        }
                                        ExifTag mCrtTag;
                                        // Unknown ids are kept under their numeric name only when
                                        // ShowUnknownMakernoteTags is on. Their Selection is "0",
                                        // so the Selection options drop them anyway.
                                        if (!makerNotes.Exists(entry.Id))
                                        {
                                            if (Settings.Default.ShowUnknownMakernoteTags)
                                            {
                                                mCrtTag = new ExifTag {Selection = "0", Name = entry.Id.ToString()};
                                            }
                                            else
                                            {
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            mCrtTag = makerNotes.Get(entry.Id);
                                        }

                                        if (readOpt == TagReadingOptions.MakerNotesSelection || readOpt == TagReadingOptions.AllSelection)
                                        {
                                            if (mCrtTag.Selection != "1")
                                            {
                                                continue;
                                            }
                                        }
                                        // Count is the number of components, and the byte length
                                        // is count times the type's size. For example, 3 unsigned
                                        // shorts are 6 bytes.
                                        int count = convertToInt32(new[] { p.Value[j + 4], p.Value[j + 5], p.Value[j + 6], p.Value[j + 7] }, makerNotes.IsSmallIndian);
                                        entry.Len = count * ExifTag.ExifDataLength[(ExifDataTypes)entry.Type];
                                        entry.Value = new byte[entry.Len];

                                        // Values of up to four bytes are stored inline in the
                                        // entry's last four bytes.
                                        if (entry.Len <= 4)
                                        {
                                            for (int t = 0; t < entry.Len; t++)
                                            {
                                                entry.Value[t] = p.Value[j + 8 + t];
                                            }
                                        }
                                        else
                                        {
                                            // Longer values live elsewhere in the maker-note
                                            // bytes, at the offset plus the maker's OffsetShift.
                                            // An entry whose data would run past the end is
                                            // skipped.
                                            uint offset = convertToInt32U(new[] { p.Value[j + 8], p.Value[j + 9], p.Value[j + 10], p.Value[j + 11] }, makerNotes.IsSmallIndian);
                                            if (offset + entry.Len + makerNotes.OffsetShift > p.Len)
                                            {
                                                continue;
                                            }

                                            for (int k = 0; k < entry.Len; k++)
                                            {
                                                entry.Value[k] = p.Value[offset + k + makerNotes.OffsetShift];
                                            }
                                        }

                                        // Decodes the entry recursively, using the maker's byte
                                        // order.
                                        string val = DecodeTag(entry, mCrtTag, makerNotes.IsSmallIndian);
                                        if (string.IsNullOrEmpty(val))
                                        {
                                            continue;
                                        }
                                        // The maker-note value replaces an EXIF value of the same
                                        // name unless the option is All.
                                        if (readOpt != TagReadingOptions.All && properties.ContainsKey(mCrtTag.Name))
                                        {
                                            properties.Remove(mCrtTag.Name);
                                        }
                                        properties.Add(mCrtTag.Name + MakerNoteSign, val);
                                    }
                                    catch (System.Exception exc)
                                    {
                                        Alerts.Log("{0} {1}", exc.Message, p.Id);
                                    }
                                }
                            }
                        }
                    }
                    else if (crtTag.Format == "firstbyte")
                    {
                        if (p.Value != null && p.Value.Length > 0)
                        {
                            byte first = p.Value[0];
                            str = crtTag.Exists(first) ? crtTag.Get(first) : Encoding.ASCII.GetString(p.Value).Replace('\0', ' ').Trim();
                        }
                    }
                    else if (crtTag.Format == "lastbyte")
                    {
                        // Reads the byte at index 4, so at least five bytes are required.
                        if (p.Value != null && p.Value.Length > 4)
                        {
                            byte last = p.Value[4];
                            str = crtTag.Exists(last) ? crtTag.Get(last) : Encoding.ASCII.GetString(p.Value).Replace('\0', ' ').Trim();
                        }
                    }
                    else
                    {
                        // The first byte is looked up in the value table. Otherwise all bytes are
                        // shown as ASCII text.
                        str = crtTag.Exists(p.Value[0]) ? crtTag.Get(p.Value[0]) : Encoding.ASCII.GetString(p.Value).Replace('\0', ' ').Trim();
                    }
                    break;
                case ExifDataTypes.SignedShort:
                    // convertToInt16 returns 0 unless exactly two bytes are passed.
                    str = convertToInt16(p.Value, isSmallIndian).ToString();
                    break;

                case ExifDataTypes.SignedLong:
                    str = convertToInt32(p.Value, isSmallIndian).ToString();
                    break;

                case ExifDataTypes.SignedRational:

                    var signedNumerator = new byte[p.Len / 2];
                    var signedDenominator = new byte[p.Len / 2];
                    Array.Copy(p.Value, 0, signedNumerator, 0, p.Len / 2);
                    Array.Copy(p.Value, p.Len / 2, signedDenominator, 0, p.Len / 2);

                    var sr = new Rational(convertToInt32(signedNumerator, isSmallIndian), convertToInt32(signedDenominator, isSmallIndian));
                    if (crtTag.Format == "1calc")
                    {
                        str = "1/" + Math.Round(Math.Pow(2, sr.ToDouble()));
                    }
                    else if (crtTag.Format == "round")
                    {
                        str = Math.Round(sr.ToDouble(), 4).ToString();
                    }
                    else if (crtTag.Format == "double")
                    {
                        str = sr.ToDouble().ToString();
                    }
                    else
                    {
                        str = sr.ToString();
                    }

                    break;
                // Float types produce "", so such tags are never stored.
                case ExifDataTypes.SingleFloat:
                    break;
                case ExifDataTypes.DoubleFloat:
                    break;
            }
            return str;
        }

        /// <summary>
        /// Resolves the name through the EXIF definitions and then the GPS ones. An unknown name
        /// throws.
        /// </summary>
        public void setTag(string name, string data)
        {
            int? id = exifTags.GetIdByName(name) ?? gpsTags.GetIdByName(name);
            if(!id.HasValue)
            {
                throw new System.Exception("Unknown tag " + name);
            }
            setTag(id.Value, data);
        }

        public void setTag(int id, string data)
        {
            // Writes the text as ASCII with a trailing NUL. The length counts that NUL, so "abc"
            // is stored as 4 bytes.
            setTag(id, data.Length + 1, (short) ExifDataTypes.AsciiStrings, Encoding.ASCII.GetBytes(data + "\0"));
        }

        public void setTag(string name, int len, short type, byte[] data)
        {
            int? id = exifTags.GetIdByName(name) ?? gpsTags.GetIdByName(name);
            if(!id.HasValue)
            {
                throw new System.Exception("Unknown tag " + name);
            }
            setTag(id.Value, len, type, data);
        }

        /// <summary>
        /// PropertyItem has no public constructor, so the bitmap's first item serves as a template.
        /// A bitmap with no items therefore cannot take a new tag. SetPropertyItem then adds or
        /// replaces the item with this id, and the dictionary entry under the tag's plain name is
        /// refreshed or removed.
        /// </summary>
        public void setTag(int id, int len, short type, byte[] data)
        {
            if(bmp.PropertyItems == null || bmp.PropertyItems.Length == 0)
            {
                throw new System.Exception("Can not create property item");
            }
            PropertyItem pi = bmp.PropertyItems[0];
            pi.Id = id;
            pi.Type = type;
            pi.Len = len;
            pi.Value = new byte[data.Length];
            data.CopyTo(pi.Value, 0);
            bmp.SetPropertyItem(pi);
            ExifTag tag = GetCrtTag(pi);
            if(tag != null)
            {
                string value = DecodeTag((ExifPropertyItem)pi, tag);
                if(!string.IsNullOrEmpty(value))
                {
                    properties[tag.Name] = value;
                }
                else
                {
                    if(properties.ContainsKey(tag.Name))
                    {
                        properties.Remove(tag.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Returns "name: value" lines, sorted. With extraInfo, a line giving size, megapixels and
        /// aspect ratio goes first.
        /// </summary>
        public List<string> GetItems(bool extraInfo = true)
        {
            var items = (from k in properties.Keys select string.Format("{0}: {1}", k, properties[k])).ToList();
            items.Sort();
            if (extraInfo)
            {
                // Divides the long side by the short side, so portrait and landscape give the same
                // ratio.
                float ratio = bmp.Width >= bmp.Height ? (float) bmp.Width/(float) bmp.Height : (float) bmp.Height/(float) bmp.Width;
                string ar;
                // 4000×3000 gives 1.33, so "4:3". 6000×4000 gives 1.5, so "3:2". 1920×1080 gives
                // 1.78, so "16:9". Any other ratio falls back to the reduced width:height, so
                // 1000×1000 gives "1:1".
                if (ratio > 1.25 && ratio < 1.4) ar = "4:3";
                else if (ratio > 1.4 && ratio < 1.6) ar = "3:2";
                else if (ratio > 1.7 && ratio < 1.85) ar = "16:9";
                else
                    ar = new Rational(bmp.Width, bmp.Height).ToString(":");
                // For 4000×3000 this reads "4000 x 3000 (12.0MP, 4:3)".
                items.Insert(0, string.Format("{0} x {1} ({2:0.0}MP, {3})", bmp.Width, bmp.Height, ((double)bmp.Width * bmp.Height) / 1000000,ar));
            }
            return items;
        }

        public void SaveAs(string path)
        {
            bmp.Save(path);
        }

        /// <summary>
        /// Saves to a random file name in the temp folder and returns that path.
        /// </summary>
        public string SaveAsTemp()
        {
            string tmp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            SaveAs(tmp);
            return tmp;
        }


        /// <summary>
        /// Converts an orientation value to clockwise degrees. Every value other than 3, 6 and 8
        /// gives 0.
        /// </summary>
        public static int OrientationPos2Deg(int pos)
        {
            switch (pos)
            {
                case 8:
                    return 270;
                case 3:
                    return 180;
                case 6:
                    return 90;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Rotates only by rewriting the orientation tag; the pixels are not touched. A positive
        /// direction steps one place clockwise and a negative one counterclockwise, and the new
        /// value is returned. From 6, +1 gives 3; from 1, −1 gives index (0+3)%4, which is 8.
        /// </summary>
        public static int RotateByExif(string path, int direction)
        {
            // A missing tag (0) counts as 1. An orientation not found in the array, and a zero
            // direction, both lead to 1 being written.
            int orientation = 1;
            var tmp = string.Format("{0}{1}{2}", Path.GetTempPath(), Path.DirectorySeparatorChar, Path.GetRandomFileName());
            using (var bmp = new Bitmap(path))
            {
                var exif = new EXIFextractor(bmp, EXIFextractor.TagReadingOptions.None);

                for (int i = 0; i < OrientationPositions.Length; i++)
                {
                    if ((exif.Orientation == 0 ? 1 : exif.Orientation) != OrientationPositions[i]) continue;
                    if (direction > 0)
                    {
                        orientation = OrientationPositions[(i + 1) % OrientationPositions.Length];
                    }
                    else if (direction < 0)
                    {
                        orientation = OrientationPositions[(i + OrientationPositions.Length - 1) % OrientationPositions.Length];
                    }
                }

                // Two little-endian bytes: the value sits in the low byte.
                exif.setTag(EXIFextractor.OrientationId, 2, (short)ExifDataTypes.UnsignedShort, new byte[] { (byte)orientation, 0 });

                // A Bitmap opened from a path keeps the file locked, so the result goes to a temp
                // file first.
                bmp.Save(tmp);
            }
            // Runs after the using block has released the source file.
            EXIFextractor.ReplaceFile(tmp, path);

            return orientation;
        }

        /// <summary>
        /// Writes the given value as the orientation without checking it, using the same temp-file
        /// and replace steps as RotateByExif.
        /// </summary>
        public static void SetOrientation(string path, byte value)
        {
            var tmp = string.Format("{0}{1}{2}",Path.GetTempPath(), Path.DirectorySeparatorChar,Path.GetRandomFileName());
            using (var bmp = new Bitmap(path))
            {
                var exif = new EXIFextractor(bmp, EXIFextractor.TagReadingOptions.None);
                exif.setTag(EXIFextractor.OrientationId, 2, (short)ExifDataTypes.UnsignedShort, new byte[] { value, 0 });
                bmp.Save(tmp);
            }
            EXIFextractor.ReplaceFile(tmp, path);
        }

        /// <summary>
        /// With recycle, the original is sent to the Recycle Bin, and only error dialogs are shown.
        /// Otherwise it is deleted permanently. The temp file then takes the original's name.
        /// </summary>
        public static void ReplaceFile(string tmp, string final, bool recycle = true)
        {
            if (recycle)
            {
                FileSystem.DeleteFile(final, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            }
            else
            {
                File.Delete(final);
            }

            File.Move(tmp, final);
        }


        /// <summary>
        /// One line per property, in dictionary order, unsorted unlike GetItems.
        /// </summary>
        public override string ToString()
        {
            var str = new StringBuilder();
            foreach (string key in properties.Keys)
            {
                str.AppendLine(string.Format("{0}: {1}", key, properties[key]));
            }
            return str.ToString();
        }

        #region Static Converting Methods

        /// <summary>
        /// Each converter returns 0 when the array length is not exact. Little-endian is the
        /// default, so the bytes 0x34,0x12 read as 0x1234; big-endian reads them as 0x3412.
        /// </summary>
        private static int convertToInt16(byte[] arr, bool isLittleIndian = true)
        {
            if (arr.Length != 2)
            {
                return 0;
            }
            if (isLittleIndian)
            {
                return (arr[1] << 8) | arr[0];
            }
            return (arr[0] << 8) | arr[1];
        }

        private static int convertToInt32(byte[] arr, bool isLittleIndian = true)
        {
            if (arr.Length != 4)
            {
                return 0;
            }
            if (isLittleIndian)
            {
                return (arr[3] << 24) | (arr[2] << 16) | (arr[1] << 8) | arr[0];
            }
            return (arr[0] << 24) | (arr[1] << 16) | (arr[2] << 8) | arr[3];
        }

        private static UInt32 convertToInt32U(byte[] arr, bool isLittleIndian = true)
        {
            if (arr.Length != 4)
            {
                return 0;
            }
            if (isLittleIndian)
            {
                // Shifting arr[3] by 24 can give a negative int when its top bit is set; the cast
                // keeps its bits as the unsigned value.
                return (UInt32)((arr[3] << 24) | (arr[2] << 16) | (arr[1] << 8) | arr[0]);
            }
            return (UInt32)((arr[0] << 24) | (arr[1] << 16) | (arr[2] << 8) | arr[3]);
        }

        private static UInt32 convertToInt16U(byte[] arr, bool isLittleIndian = true)
        {
            if (arr.Length != 2)
            {
                return 0;
            }
            if (isLittleIndian)
            {
                // The combined value is at most 0xFFFF, so the conversion cannot overflow.
                return Convert.ToUInt16((arr[1] << 8) | arr[0]);
            }
            return Convert.ToUInt16((arr[0] << 8) | arr[1]);

        }
        #endregion

        public void Dispose()
        {
            if (!mustDispose) return;
            if (bmp != null)
            {
                bmp.Dispose();
            }
            mustDispose = false;
        }

        /// <summary>
        /// Yields the stored pairs, including maker-note names with their suffix.
        /// </summary>
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return properties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return properties.GetEnumerator();
        }

        public int Count
        {
            get { return properties.Count; }
        }

        /// <summary>
        /// Returns "" for a missing name instead of throwing. Maker-note values need the
        /// MakerNoteSign suffix in the key.
        /// </summary>
        public string this[string index]
        {
            get { return properties.ContainsKey(index) ? properties[index] : ""; }
        }

    }
}
