/*
 * Loads an XML description of EXIF tags into a lookup keyed by numeric tag id. The constructor
 * runs ReadTags over every tag element and then calls the virtual ReadOther, which MakerNotes
 * overrides to read header settings from the same document. Each ExifTag holds a name, a type
 * string and a map from raw values to descriptions. Its static tables pair each ExifDataTypes
 * member with a byte size and with the type prefix that IsSameType matches. ExifPropertyItem
 * copies a System.Drawing PropertyItem into a form whose properties can be set.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace PhotoSelector
{
	public class ExifPropertyItem
	{
		public int Id { get; set; }
		public int Len { get; set; }
		public short Type { get; set; }
		public byte[] Value { get; set; }

		public static implicit operator ExifPropertyItem(PropertyItem pi)
		{
			// The value bytes are copied into a new array, so later changes to one object's bytes
			// do not reach the other; a null Value leaves Value null.
			var t = new ExifPropertyItem { Id = pi.Id, Len = pi.Len, Type = pi.Type };
			if (pi.Value != null)
			{
				t.Value = new byte[pi.Value.Length];
				pi.Value.CopyTo(t.Value, 0);
			}
			return t;
		}
	}

	public class ExifTag
	{
		/// <summary>
		/// Keys are either a number written as decimal text or an uppercased string, so a lookup
		/// must use the matching overload. Add(26, ...) stores key "26", which Get(26L) finds;
		/// Add("Auto", ...) stores "AUTO", which Get("auto") finds.
		/// </summary>
		private readonly Dictionary<string, string> values = new Dictionary<string, string>();

		public string Name { get; set; }
		public string Type { get; set; }

		public string Selection { get; set; }

		public string Format { get; set; }

		public void Add(int id, string value)
		{
			values[id.ToString("d")] = value;
		}

		public void Add(string id, string value)
		{
			values[id.ToUpper()] = value;
		}

		public bool Exists(long id)
		{
			return values.ContainsKey(id.ToString("d"));
		}

		public bool Exists(string id)
		{
			return values.ContainsKey(id.ToUpper());
		}

		public string Get(long id)
		{
			return values.ContainsKey(id.ToString("d")) ? values[id.ToString("d")] : null;
		}

		public string Get(string id)
		{
			return values.ContainsKey(id.ToUpper()) ? values[id.ToUpper()] : null;
		}

		public bool IsSameType(int ntype)
		{
			try
			{
				// An ntype with no entry in the map throws KeyNotFoundException, and a null Type
				// throws as well; both cases return false instead of raising.
				return Type.StartsWith(dataTypeMap[(ExifDataTypes)ntype]);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Size in bytes of one component of each EXIF data type.
		/// </summary>
		private static readonly Dictionary<ExifDataTypes, int> dataLength =
			new Dictionary<ExifDataTypes, int>
			{
				{ExifDataTypes.UnsignedByte, 1 },
				{ExifDataTypes.AsciiStrings, 1 },
				{ExifDataTypes.UnsignedShort, 2 },
				{ExifDataTypes.UnsignedLong, 4 },
				{ExifDataTypes.UnsignedRational, 8 },
				{ExifDataTypes.SignedByte, 1 },
				{ExifDataTypes.Undefined, 1 },
				{ExifDataTypes.SignedShort, 2 },
				{ExifDataTypes.SignedLong, 4 },
				{ExifDataTypes.SignedRational, 8 },
				{ExifDataTypes.SingleFloat, 4 },
				{ExifDataTypes.DoubleFloat, 8}
			};

		private static readonly Dictionary<ExifDataTypes, string> dataTypeMap =
			new Dictionary<ExifDataTypes, string>
			{
				{ExifDataTypes.UnsignedByte, "int8u"},
				{ExifDataTypes.AsciiStrings, "string"},
				{ExifDataTypes.UnsignedShort, "int16u"},
				{ExifDataTypes.UnsignedLong, "int32u"},
				{ExifDataTypes.UnsignedRational, "rational64u"},
				{ExifDataTypes.SignedByte, "int8s"},
				{ExifDataTypes.Undefined, "undef"},
				{ExifDataTypes.SignedShort, "int16s"},
				{ExifDataTypes.SignedLong, "int32s"},
				{ExifDataTypes.SignedRational, "rational64s"},
				{ExifDataTypes.SingleFloat, "float"},
				{ExifDataTypes.DoubleFloat, "double"}
			};

		public static Dictionary<ExifDataTypes, int> ExifDataLength => dataLength;

		public static Dictionary<ExifDataTypes, string> ExifDataTypeMap => dataTypeMap;
	}

	public class ExifTagCollection:IEnumerable<KeyValuePair<int, ExifTag>>
	{
		private readonly Dictionary<int, ExifTag> tags = new Dictionary<int, ExifTag>();

		public ExifTagCollection(string path)
		{
			// ReadOther runs inside this constructor after ReadTags, so an override executes
			// before the body of any derived constructor.
			var doc = XDocument.Load(path);
			ReadTags(doc);
			ReadOther(doc);
		}

		protected virtual void ReadOther(XDocument doc)
		{
		}

		private void ReadTags(XDocument doc)
		{
			// Each tag needs exactly one name, type and id descendant, or Single throws and
			// loading stops. Format and selection are kept only when exactly one is present.
			foreach (var tt in doc.Descendants("tag"))
			{
				var tag = new ExifTag
				{
					Name = tt.Descendants("name").Single().Value,
					Type = tt.Descendants("type").Single().Value
				};
				foreach (var val in tt.Descendants("value"))
				{
					// Values without a descr attribute are skipped.
					if (!val.HasAttributes) continue;
					var descr = val.Attribute("descr");
					if (descr == null) continue;
					// Text starting with 0x is parsed as hex and other text as decimal. A number
					// is stored under its decimal key and anything else under its original text,
					// so "0x1A" becomes key "26". A 0x value that fails the hex parse is stored as
					// text.
					var text = val.Value.ToLower();
					var isNumber = false;
					int number;
					if (text.StartsWith("0x"))
					{
						if (int.TryParse(text.Remove(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out number))
							isNumber = true;
					}
					else if (int.TryParse(text, out number))
						isNumber = true;
					if (isNumber)
						tag.Add(number, descr.Value);
					else
						tag.Add(val.Value, descr.Value);
				}

				var formats = (from f in tt.Descendants("format")
							   select f).ToList();
				if (formats.Count() == 1)
					tag.Format = formats.Single().Value;

				var selections = (from s in tt.Descendants("selection")
								  select s).ToList();
				if (selections.Count() == 1)
					tag.Selection = selections.Single().Value;
				// An id that parses neither as hex nor as decimal drops the whole tag, and a
				// repeated id replaces the earlier tag.
				var idText = tt.Descendants("id").Single().Value.ToLower();
				var id = 0;
				if (idText.StartsWith("0x"))
				{
					if (!int.TryParse(idText.Remove(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out id)) continue;
				}
				else
				{
					if (!int.TryParse(idText, out id)) continue;
				}
				tags[id] = tag;
			}
		}

		public bool Exists(int id)
		{
			return tags.ContainsKey(id);
		}

		public ExifTag Get(int id)
		{
			// An unknown id gives null instead of throwing.
			return tags.ContainsKey(id) ? tags[id] : null;
		}

		public int? GetIdByName(string name)
		{
			// Returns the first key, in dictionary enumeration order, whose name matches exactly,
			// or null when none matches.
			var t = (from tt in tags
					 where tt.Value.Name == name
					 select tt.Key).ToList();
			if (t.Count() < 1)
				return null;
			return t.First();
		}
		public IEnumerator<KeyValuePair<int, ExifTag>> GetEnumerator()
		{
			return tags.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return tags.GetEnumerator();
		}

	}

	public sealed class MakerNotes : ExifTagCollection
	{
		public string Maker { get; set; }
		public string Header { get; set; }
		public int HeaderLength { get; set; }
		public int OffsetShift { get; set; }
		public bool IsSmallIndian { get; set; }

		public MakerNotes(string path) : base(path)
		{
		}


		protected override void ReadOther(XDocument doc)
		{
			// Each element must appear exactly once and parse, or the exception stops the
			// construction.
			Maker = doc.Descendants("maker").Single().Value;
			Header = doc.Descendants("header").Single().Value;
			HeaderLength = int.Parse(doc.Descendants("header_length").Single().Value);
			OffsetShift = int.Parse(doc.Descendants("offset_shift").Single().Value);
			IsSmallIndian = bool.Parse(doc.Descendants("is_small_indian").Single().Value);
		}
	}
}
