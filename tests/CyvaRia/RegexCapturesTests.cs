/*
 * Checks the regex helper, which gathers the captures of every group of every match, in order,
 * into one flat list.
 */
using System;
using System.Collections.Generic;
using CyvaRia;
using Xunit;

namespace Tests.CyvaRia
{
    public class RegexCapturesTests
    {
        [Fact]
        public void CollectsEveryCaptureOfEveryMatch()
        {
            var rc = new RegexCaptures(@"(\w)=(\d+)");
            // Two matches with two groups each give four strings; group 0, the whole match, is
            // left out.
            Assert.Equal(new[] { "a", "1", "b", "22" }, rc.Match("a=1, b=22"));
            Assert.True(rc.IsMatched);
            Assert.Equal(4, rc.NrOfCaptures);
            Assert.Equal("22", rc[3]);
            Assert.Equal(new[] { "a", "1", "b", "22" }, new List<string>(rc));
            // A repeated group yields each of its captures, not only the last one, so x, y and z
            // all appear.
            Assert.Equal(new[] { "x", "y", "z" }, RegexCaptures.Extract(@"(?:(\w),)+", "x,y,z,"));
            Assert.Equal("B", RegexCaptures.ExtractOne("(b)", "aB", RegexCaptures.IgnoreCase));
        }

        [Fact]
        public void NoMatchLeavesNoCaptures()
        {
            var rc = new RegexCaptures(@"(\d)", "a1");
            // The constructor that takes an input has already matched "a1", which gives one
            // capture, so index 1 is out of range.
            Assert.Throws<IndexOutOfRangeException>(() => rc[1]);
            // A failed match returns null and clears the stored captures, so indexing afterwards
            // throws NullReferenceException.
            Assert.Null(rc.Match("none"));
            Assert.False(rc.IsMatched);
            Assert.Throws<NullReferenceException>(() => rc[0]);
            Assert.Empty(RegexCaptures.Extract(@"(\d)", "none"));
            Assert.Equal("", RegexCaptures.ExtractOne(@"(\d)", "none"));
            // A pattern without a group has no captures, and ExtractOne then gives the empty
            // string.
            Assert.Equal("", RegexCaptures.ExtractOne(@"\d", "1"));
        }
    }
}
