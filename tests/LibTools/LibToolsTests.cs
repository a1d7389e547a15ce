/*
 * Checks small LibTools helpers by their exact output: date stamps written by a trace listener, a
 * stable sort limited to a range, a date converter's short format, and which symbols the Unicode
 * escaper rewrites.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Threading;
using LibTools;
using Xunit;

namespace Tests.LibTools
{
    public class LibToolsTests
    {
        [Fact]
        public void TraceListenerPrefixesEachWriteWithDateAndTime()
        {
            StringWriter sw = new StringWriter();
            AppCustomTraceListener listener = new AppCustomTraceListener(sw);
            listener.Write("a");
            listener.WriteLine("b");
            listener.Flush();
            // The output reads date, ": a", date, ": b", newline. Splitting on ": a" leaves the
            // first stamp in parts[0] and the second stamp plus ": b" and the newline in parts[1].
            string[] parts = sw.ToString().Split(new[] { ": a" }, StringSplitOptions.None);
            Assert.True(Math.Abs((DateTime.Parse(parts[0]) - DateTime.Now).TotalMinutes) < 1);
            Assert.EndsWith(": b" + Environment.NewLine, parts[1]);
            // Cutting the three characters of ": b" and the newline off parts[1] leaves the second
            // stamp, which must parse as a date.
            Assert.True(DateTime.TryParse(parts[1].Substring(0, parts[1].Length - 3 - Environment.NewLine.Length), out _));
        }

        [Fact]
        public void MergeSortSortsOnlyTheRangeAndKeepsEqualItemsInOrder()
        {
            object[] items = { "z0", "b1", "a2", "b3", "a4", "c5", "a6" };
            ArrayList source = new ArrayList(items), destination = new ArrayList(items);
            // Indices 1 to 5 get sorted, so the end bound 6 is exclusive: "z0" and "a6" stay put.
            // The comparer looks only at the first letter, so a2 before a4 and b1 before b3 shows
            // that equal items keep their order.
            MergeSort.Sort(source, destination, 1, 6, (x, y) => ((string)x)[0].CompareTo(((string)y)[0]));
            Assert.Equal(new object[] { "z0", "a2", "a4", "b1", "b3", "c5", "a6" }, destination.ToArray());
        }

        [Fact]
        public void DateConverterWritesShortDateAndShortTime()
        {
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            // The invariant culture fixes the short patterns at MM/dd/yyyy and HH:mm, so the
            // seconds of the sample date are dropped.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                object text = new RuleRunDateConverter().ConvertTo(new DateTime(2024, 1, 2, 3, 4, 5), typeof(string));
                Assert.Equal("01/02/2024 03:04", text);
            }
            finally { Thread.CurrentThread.CurrentCulture = old; }
        }

        [Fact]
        public void UnicodeEscapesCurrencyMathAndOtherPunctuationOnly()
        {
            Assert.Equal("a\\u0024\\u002b\\u0021-(\u00e9\\u20ac", Unicode.ConvertSymbolToUnicode("a$+!-(\u00e9\u20ac"));
            Assert.Equal(string.Empty, Unicode.ConvertSymbolToUnicode(string.Empty));
        }
    }
}
