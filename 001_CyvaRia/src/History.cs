using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;

namespace CyvaRia
{
	/// <summary>
	/// A bounded time sorted collection of unique items.
	/// </summary>
	/// <typeparam name="T">The type of the object contained</typeparam>

	[Serializable]
	public class History<T> where T : IEquatable<T>
    {
		/// <summary>
		/// Item added to the list, stores object and access/edit time
		/// </summary>
		public struct HistoryItem : IEquatable<HistoryItem>
		{
			public T val;
			public DateTime date;

			/// <summary>
			/// Every new item is stamped with the current local time, and all ordering depends only
			/// on this stamp.
			/// </summary>
			public HistoryItem(T v)
			{
				val = v;
				date = DateTime.Now;
			}

            /// <summary>
            /// retouch the object
            /// </summary>
			public void Touch()
			{
				date = DateTime.Now;
			}

			#region Equality Operators

			/// <summary>
			/// Compares the objects
			/// </summary>
			public bool Equals(HistoryItem hi)
			{
				// Equality and hash use the value only, never the date. So List.Remove with an
				// item removes the first entry holding that value, whatever its time.
				return (val.Equals(hi.val));
			}

			/// <summary>
			/// Compares the objects
			/// </summary>
			public override int GetHashCode()
			{
				return val.GetHashCode();
			}

			/// <summary>
			/// Check if an item is the same of the other
			/// </summary>
			/// <returns></returns>
			public static bool operator ==(HistoryItem h1, HistoryItem h2)
			{
				return h1.Equals(h2);
			}

			/// <summary>
			/// Check if an item is different of the other
			/// </summary>
			/// <param name="h1"></param>
			/// <param name="h2"></param>
			/// <returns></returns>
			public static bool operator !=(HistoryItem h1, HistoryItem h2)
			{
				return !(h1 == h2);
			}

			/// <summary>
			/// Compares dates of the items
			/// </summary>
			/// <param name="h"></param>
			/// <returns>1 if it's older, 0 if they are equal and -1 if it's newer</returns>
			public int IsThisOlder(HistoryItem h)
			{
				// Returns 1 when this item is older. Sorting with it therefore puts the newest
				// first: stamps 10:00 and 11:00 sort as 11:00, 10:00.
				return (date < h.date) ? 1 : ((date == h.date) ? 0 : -1);
			}

			/// <summary>
			/// Check if this item is older than the other
			/// </summary>
			/// <param name="h1"></param>
			/// <param name="h2"></param>
			/// <returns></returns>
			public static bool operator <(HistoryItem h1, HistoryItem h2)
			{
				return h1.IsThisOlder(h2) == 1;
			}
			
			/// <summary>
			/// Check if this item is newer than the other
			/// </summary>
			/// <param name="h1"></param>
			/// <param name="h2"></param>
			/// <returns></returns>
			public static bool operator >(HistoryItem h1, HistoryItem h2)
			{
				return h1.IsThisOlder(h2) == -1;
			}

			#endregion
		}

		/// <summary>
		/// Class to compare two items and sort them
		/// </summary>
		public class HistoryComparer : IComparer<HistoryItem>
		{
			int IComparer<HistoryItem>.Compare(HistoryItem x, HistoryItem y)
			{
				// Older items compare as greater, so List.Sort moves them towards the end.
				return x.IsThisOlder(y);
			}
		}

		/// <summary>
		/// Default size for each instance
		/// </summary>
		public static int DefaultMaxSize = 50;

		/// <summary>
		/// Event raised when it is notified a change in the collection
		/// </summary>
		public event HistoryChanged OnHistoryChanged;

		/// <summary>
		/// History data
		/// </summary>
		private readonly List<HistoryItem> items;

		/// <summary>
		/// Maximum capacity of the collection
		/// </summary>
		private int maxSize;


		#region Managment

		/// <summary>
		/// History items accessor
		/// </summary>
		public List<HistoryItem> Items
		{
			get { return items; }
		}

		/// <summary>
		/// Maximum size of the collection
		/// </summary>
		public int MaxSize
		{
			get { return maxSize; }
			set
			{
				maxSize = value;
				if (items.Count > maxSize)
				{
					// Sorting newest-first makes removal from the tail drop the oldest items. For
					// example, 5 items with MaxSize set to 3 lose the two oldest and raise one
					// change event.
					items.Sort(new HistoryComparer());
					while (items.Count > maxSize)
					{
						items.RemoveAt(items.Count - 1);
					}
					if (OnHistoryChanged != null) OnHistoryChanged();
				}
			}
		}

		/// <summary>
		/// Check how many items the collection contains
		/// </summary>
		public int Size
		{
			get { return items.Count; }
		}

		/// <summary>
		/// Collection of unique objects
		/// </summary>
		public History()
			: this(defaultPath, DefaultMaxSize)
		{ }

		/// <summary>
		/// Collection of unique objects
		/// </summary>
		public History(int mSize)
			: this(defaultPath, mSize)
		{ }

		/// <summary>
		/// Collection of unique objects
		/// </summary>
		public History(string fpath, int mSize)
		{
			maxSize = mSize;
			// mSize is also the initial list capacity, so a negative size makes the List
			// constructor throw.
			items = new List<HistoryItem>(mSize);
			path = fpath;
		}
		#endregion

		#region Persistence

		/// <summary>
		/// Default file to save history
		/// </summary>
		protected static readonly string defaultPath = Misc.GetUserPath("hist.xml");

		/// <summary>
		/// File path accessor
		/// </summary>
		public string Path { get { return path; } }
		protected string path = "";

		/// <summary>
		/// Load the object from file
		/// </summary>
		/// <returns>a new object, empty if it isn't loaded</returns>
		public static History<T> Load()
		{
			return Load(defaultPath);
		}

		/// <summary>
		/// Load the object from a given file
		/// </summary>
		/// <param name="fpath"></param>
		/// <returns>a new object, empty if it isn't loaded</returns>
		public static History<T> Load(string fpath)
		{
			// LoadObj returns null for a missing file or a failed read. The caller then gets an
			// empty history with the default size.
			History<T> hst = (History<T>)LoadObj(fpath, typeof(History<T>));
			if (hst == null)
			{
				hst = new History<T>(fpath, DefaultMaxSize);
			}

			// path has no public setter, so the XML does not carry it. Setting it here makes Save
			// write back to the file that was loaded.
			hst.path = fpath;
			
			return hst;
		}

		/// <summary>
		/// Loads the object from a file
		/// </summary>
		/// <param name="fpath"></param>
		/// <param name="t"></param>
		/// <returns></returns>
        protected static object LoadObj(string fpath, Type t)
		{
            object rs = null;
			try
			{
				// A missing file returns null without logging anything.
				if (!File.Exists(fpath)) return null;
                var s = new XmlSerializer(t);
                using var fs = new FileStream(fpath, FileMode.Open);

				rs = s.Deserialize(fs);

				fs.Close();
			}
			catch (Exception e)
			{
				Alerts.Debug(e);
			}
			return rs;
		}

		/// <summary>
		/// Save the object to a file
		/// </summary>
		/// <returns></returns>
		public bool Save()
		{
			return Save(path);
		}

		/// <summary>
		/// Save the object to a given file
		/// </summary>
		/// <param name="fpath"></param>
		/// <returns></returns>
		public virtual bool Save(string fpath)
		{
			try
			{
				DirectoryInfo dinfo = Directory.GetParent(fpath);

				// GetParent returns null for a root path. The exception below turns this into a
				// false return.
				if (dinfo == null)
					throw new Exception("Invalid path: " + fpath);
				
				if(!dinfo.Exists) 
					Directory.CreateDirectory(dinfo.FullName);
				
                // GetType() makes a derived History serialize as its own type, matching the type
                // its Load asks the serializer for.
                var s = new XmlSerializer(GetType());
                using TextWriter w = new StreamWriter(fpath);

                s.Serialize(w, this);
                w.Close();
            }
            catch (Exception e)
            {
                Alerts.Debug(e);
                return false;
            }

			return true;
		}

		#endregion

		#region Aux Methods

		/// <summary>
		/// Get the list of values stored (list sorted by access time, newest first)
		/// </summary>
		/// <returns></returns>
		public List<T> GetValues()
		{
            var ret = new List<T>(items.Count);

			// The stored list is sorted in place, so the order of Items changes as a side effect.
			items.Sort(new HistoryComparer());

			foreach (HistoryItem hi in items)
			{
				ret.Add(hi.val);
			}

			return ret;
		}

		/// <summary>
		/// Find an item in the collection
		/// </summary>
		/// <param name="o"></param>
		/// <returns>The first instance on the key collection</returns>
		private HistoryItem? Find(T o)
		{
			foreach (var hi in items)
			{
				if (hi.val.Equals(o)) return hi;
			}
            return null;
		}

		/// <summary>
		/// Get newest item on the collection
		/// </summary>
		private HistoryItem? NewestItem()
		{
			if (items.Count == 0) return null;
			HistoryItem o = items[0];
			for (int i = 1; i < items.Count; ++i)
			{
				// A full scan is used because Add appends without sorting, so the list order
				// cannot be relied on.
				if (items[i] > o) o = items[i];
			}
			return o;
		}

		/// <summary>
		/// Get oldest item on the collection
		/// </summary>
		private HistoryItem? OldestItem()
		{
			if (items.Count == 0) return null;
			HistoryItem o = items[0];
			for (int i = 1; i < items.Count; ++i)
			{
				if (items[i] < o) o = items[i];
			}
			return o;
		}

		/// <summary>
		/// Adds one value to the collection
		/// </summary>
		/// <param name="o"></param>
		private void AddOne(T o)
		{
			// An existing value is only restamped, never duplicated; this is what keeps values
			// unique. Touch raises its own change event, so Add can raise two.
			if (Touch(o)) return;

			// At capacity the oldest item is evicted before the new one goes in, so the count
			// stays at maxSize.
			if (items.Count == maxSize)
			{
                var old = OldestItem();
				if (old.HasValue)
					items.Remove(old.Value);
			}
			items.Add(new HistoryItem(o));
		}

		#endregion


		#region Operations

		/// <summary>
		/// Add one object to the collection
		/// </summary>
		/// <param name="o"></param>
		public void Add(T o)
		{
			AddOne(o);
			if (OnHistoryChanged != null) OnHistoryChanged();
		}

		/// <summary>
		/// Add a collection of objects to the history
		/// </summary>
		/// <param name="col"></param>
        public void AddRange(ICollection<T> col)
		{
			// Only one event is raised for the whole range, apart from those Touch raises for
			// values already present.
			foreach (var o in col)
			{
				AddOne(o);
			}
			if (OnHistoryChanged != null) OnHistoryChanged();
		}

		/// <summary>
		/// Removes one item from the collection
		/// </summary>
		/// <param name="o"></param>
		public void Remove(T o)
		{
            var hi = Find(o);
			if (hi != null)
			{
                items.Remove(hi.Value);
                if (OnHistoryChanged != null) OnHistoryChanged();
			}
		}

		/// <summary>
		/// Clears the collection
		/// </summary>
		public void Clear()
		{
			items.Clear();
			if (OnHistoryChanged != null) OnHistoryChanged();
		}

		/// <summary>
		/// Force the touch of an object, so consider it as the newest
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		public bool Touch(T o)
		{
			for (int i = 0; i < items.Count; ++i)
			{
				var val = items[i].val;
				if (val.Equals(o))
				{
                    // HistoryItem is a struct, and items[i].Touch() would change only a copy. The
                    // item is copied, touched and written back.
                    var hi = items[i];
                    hi.Touch();
                    items[i] = hi;

					if (OnHistoryChanged != null) OnHistoryChanged();

					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Checks if a given object is contained in the collection
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		public bool Contains(T o)
		{
			return (Find(o) != null);
		}

		/// <summary>
		/// Search the oldest item in the collection
		/// </summary>
		/// <returns>Null if its empty or it was not found</returns>
		public T Oldest()
		{
			// When the history is empty, the default struct is used, so this returns default(T),
			// which is null for strings.
			return OldestItem().GetValueOrDefault().val;
		}

		/// <summary>
		/// Search the newest item in the collection
		/// </summary>
		/// <returns>Null if its empty or it was not found</returns>
		public T Newest()
		{
			return NewestItem().GetValueOrDefault().val;
		}

		#endregion

		#region IEnumerable<T> Members

		/// <summary>
		/// History enumerator, steps gets older
		/// </summary>
		/// <returns></returns>
		public IEnumerator<T> GetEnumerator()
		{
			// Each walker sorts the list and subscribes to change events for as long as it lives.
			return new HistoryWalker<T>(this);
		}

		#endregion
	}

	/// <summary>
	/// Basic History class with string as collection type
	/// </summary>
	public class History : History<string>
	{
		public History() : base() { }
		public History(int mSize) : base(mSize) { }
		public History(string fpath, int mSize) : base(fpath, mSize) { }

		/// <summary>
		/// Load the object from file
		/// </summary>
		/// <returns>a new object, empty if it isn't loaded</returns>
		new public static History Load()
		{
			return Load(defaultPath);
		}

		/// <summary>
		/// Load the object from a given file
		/// </summary>
		/// <param name="fpath"></param>
		/// <returns>a new object, empty if it isn't loaded</returns>
		new public static History Load(string fpath)
		{
			History hst = (History)LoadObj(fpath, typeof(History));

			if (hst == null)
			{
			    hst = new History(fpath, DefaultMaxSize);
			}

			hst.path = fpath;

			return hst;
		}
	}

	/// <summary>
	/// Enumerator class to walk the collection
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class HistoryWalker<T> : IEnumerator<T>
		where T : IEquatable<T>
	{
		private readonly History<T> history;
		private int index;

		public HistoryWalker(History<T> h)
		{
			history = h;
			Reset();
			// Any change to the history moves the index back before the first item, so a walk in
			// progress starts over.
			h.OnHistoryChanged += Reset;
		}

        /// <summary>
        /// Recreate the path, first item will be the newest
        /// </summary>
		public void Reset()
		{
			// Sorting in place reorders Items for every holder of this history, newest first.
			history.Items.Sort(new History<T>.HistoryComparer());
			index = -1;
		}

		/// <summary>
		/// Current pointed value
		/// </summary>
		public T Current
		{
			get
			{
				// This throws before the first successful move, and also when the list has shrunk
				// below the index.
				if (index < 0 || index >= history.Items.Count)
					throw new InvalidOperationException("A successfull Move command must be performed before");

				return history.Items[index].val;
			}
		}

		/// <summary>
		/// Checks if the current value is the oldest (last possible to move)
		/// </summary>
		public bool CurrentIsTheOldest { get { return index >= history.Items.Count - 1; } }

        /// <summary>
		/// Checks if the current value is the newest (first possible to move)
		/// </summary>
		public bool CurrentIsTheNewest { get { return index <= 0; } }

		#region IEnumerator<T> Members

        /// <summary>Current value</summary>
		object System.Collections.IEnumerator.Current { get { return Current; } }

        /// <summary>Frees the resources of this objects</summary>
		public void Dispose()
		{
			// Unsubscribing is what releases the walker; otherwise the history's event keeps it
			// alive and keeps resetting it.
			if (history != null) history.OnHistoryChanged -= Reset;
		}

        /// <summary>
		/// Walk to the next pointer (alias to MoveToOlder method)
		/// </summary>
		/// <returns></returns>
		public bool MoveNext()
		{
            return MoveToOlder();
        }

		/// <summary>
		/// Move to the next item, found the last time
		/// </summary>
		/// <returns>False if it is over (of the collection)</returns>
		public bool MoveToOlder()
		{
			// On failure the index stays on the last item, so Current remains readable. With 3
			// items the index goes 0, 1, 2, and then MoveNext returns false at 2.
			if (index >= history.Items.Count - 1) return false;
			++index; return true;
		}

        /// <summary>
		/// Move to the previous loaded item
		/// </summary>
		/// <returns>False if it is over</returns>
		public bool MoveToNewer()
		{
            // After Reset the index is -1, so this returns false until the walker has moved at
            // least twice.
            if (index <= 0) return false;
            --index; return true;
        }
		#endregion
	}

	public class HistoryWalker : HistoryWalker<string>
	{
		public HistoryWalker(History h) : base(h) { }
	}

}
