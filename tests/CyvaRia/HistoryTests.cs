/*
 * Checks the bounded, time-ordered history lists. The tests cover dropping the oldest items past
 * the size limit, moving an item to the front when it is touched or added again, saving to and
 * loading from XML, and stepping through the items with a walker. Each test works in its own
 * random temporary directory, which Dispose removes afterwards; xUnit makes a new instance for
 * each test, so the directory is never shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CyvaRia;
using Xunit;

namespace Tests.CyvaRia
{
    public class HistoryTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public void Dispose()
        {
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }

        // Items are ordered by the time they were added or touched
        private static void AddSlowly<T>(History<T> h, params T[] values) where T : IEquatable<T>
        {
            foreach (T v in values)
            {
                // The 2 ms pause keeps the times of successive items apart, so their order is
                // fixed.
                Thread.Sleep(2);
                h.Add(v);
            }
        }

        [Fact]
        public void KeepsTheNewestItemsAndSavesThem()
        {
            string path = Path.Combine(dir, "sub", "recent.xml");
            // The "sub" folder does not exist yet; Save still returns true, so it makes the
            // folders it needs.
            var h = new History(path, 3);
            // With a limit of 3, adding the fourth item drops the oldest, "a".
            AddSlowly(h, "a", "b", "c", "d");
            Assert.False(h.Contains("a"));
            Thread.Sleep(2);
            // Touching "b" makes it the newest, which gives the newest-first order b, d, c.
            Assert.True(h.Touch("b"));
            Assert.Equal(new[] { "b", "d", "c" }, h.GetValues());
            Assert.Equal("b", h.Newest());
            Assert.Equal("c", h.Oldest());
            Assert.True(h.Save());

            var loaded = History.Load(path);
            Assert.Equal(path, loaded.Path);
            Assert.Equal(3, loaded.MaxSize);
            Assert.Equal(new[] { "b", "d", "c" }, loaded.GetValues());
            var walked = new List<string>();
            // Enumeration yields the items in the same newest-first order as GetValues.
            foreach (string s in loaded)
            {
                walked.Add(s);
            }
            Assert.Equal(new[] { "b", "d", "c" }, walked);
        }

        [Fact]
        public void GenericHistoryBoundsTouchesAndNotifies()
        {
            var h = new History<int>(Path.Combine(dir, "ints.xml"), 5);
            int changes = 0;
            h.OnHistoryChanged += () => changes++;
            AddSlowly(h, 1, 2, 3, 4);
            // Adding 2 again does not grow the list to five items; it moves 2 to the front, giving
            // 2, 4, 3, 1. The five Add calls raise six change notifications.
            AddSlowly(h, 2);
            Assert.Equal(4, h.Size);
            Assert.Equal(new[] { 2, 4, 3, 1 }, h.GetValues());
            Assert.Equal(6, changes);

            // Lowering MaxSize trims the list at once and keeps the two newest items.
            h.MaxSize = 2;
            Assert.Equal(new[] { 2, 4 }, h.GetValues());
            h.Remove(2);
            Assert.Equal(new[] { 4 }, h.GetValues());
            // Touch on a value that is not present gives false.
            Assert.False(h.Touch(9));
            Assert.True(h.Save());
            Assert.Equal(new[] { 4 }, History<int>.Load(h.Path).GetValues());

            // A missing file loads as an empty history that still keeps the path it was given.
            var empty = History.Load(Path.Combine(dir, "missing.xml"));
            Assert.Equal(0, empty.Size);
            Assert.Equal(Path.Combine(dir, "missing.xml"), empty.Path);
        }

        [Fact]
        public void AMalformedFileLoadsEmptyAndIsClosed()
        {
            string path = Path.Combine(dir, "bad.xml");
            Directory.CreateDirectory(dir);
            File.WriteAllText(path, "not a history");
            Assert.Equal(0, History.Load(path).Size);
            // Opening with FileShare.None succeeds only if Load released the file, even though its
            // content could not be parsed.
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
            }
        }

        [Fact]
        public void WalkerMovesBetweenNewerAndOlder()
        {
            var h = new History(Path.Combine(dir, "w.xml"), 5);
            AddSlowly(h, "old", "mid", "new");
            // A new walker sits before the newest item, so Current throws until the first move.
            var w = new HistoryWalker(h);
            Assert.Throws<InvalidOperationException>(() => w.Current);
            // MoveToOlder steps from the newest item toward the oldest; at the oldest it gives
            // false and stays where it is.
            Assert.True(w.MoveToOlder());
            Assert.Equal("new", w.Current);
            Assert.True(w.CurrentIsTheNewest);
            Assert.True(w.MoveToOlder());
            Assert.True(w.MoveToOlder());
            Assert.Equal("old", w.Current);
            Assert.True(w.CurrentIsTheOldest);
            Assert.False(w.MoveToOlder());
            Assert.True(w.MoveToNewer());
            Assert.Equal("mid", w.Current);

            // A change to the history resets the walker: Current throws, and MoveNext starts again
            // from the newest item.
            h.Add("newest");
            Assert.Throws<InvalidOperationException>(() => w.Current);
            Assert.True(w.MoveNext());
            Assert.Equal("newest", w.Current);
            w.Dispose();
        }
    }
}
