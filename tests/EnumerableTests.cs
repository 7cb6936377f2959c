/*
 * xUnit tests for the Linq2 Min, Max and Average extensions over plain and nullable numbers,
 * comparable objects and selector overloads. They cover skipping nulls, empty input (which throws
 * for plain forms and gives null for nullable forms), checked summing and null arguments.
 */
using System;
using System.Collections.Generic;
using Dalrazo.Linq2;
using Xunit;

namespace Dalrazo.Linq2.Tests {
    public class EnumerableTests {
        /// <summary>
        /// Implements only the non-generic IComparable, so Max must fall back to it; CompareTo
        /// casts its argument to Legacy.
        /// </summary>
        class Legacy : IComparable {
            public int N;
            public int CompareTo(object other) { return N.CompareTo(((Legacy)other).N); }
        }

        class Plain {
        }

        // One test a job
        [Fact]
        public void MinOfNullableNumbersSkipsNulls() {
            Assert.Equal(2L, new long?[] { 5, null, 2 }.Min());
            Assert.Equal(1, new[] { "ccc", "a", "bb" }.Min(s => (int?)s.Length));
        }

        [Fact]
        public void MaxOfComparableItems() {
            Assert.Equal("c", new[] { "b", "c", "a" }.Max());
            Assert.Equal("n3", new[] { 1, 3, 2 }.Max(n => "n" + n));
        }

        [Fact]
        public void MaxOfNumbers() {
            Assert.Equal(9, new[] { 3, 9, 2 }.Max());
            // Lengths 1 and 2 become 1.25 and 2.5, so the larger, 2.5, is expected.
            Assert.Equal(2.5, new[] { "a", "bb" }.Max(s => s.Length * 1.25));
        }

        [Fact]
        public void MaxOfNullableNumbersSkipsNulls() {
            Assert.Equal(9, new int?[] { 3, null, 9 }.Max());
            Assert.Equal(3m, new[] { "a", "xyz" }.Max(s => (decimal?)s.Length));
        }

        [Fact]
        public void AverageOfNumbers() {
            // The sum 7 over a count of 3 gives a double, 7.0 / 3, not the integer 2.
            Assert.Equal(7.0 / 3, new[] { 1, 2, 4 }.Average());
            Assert.Equal(1.5m, new[] { "a", "bb" }.Average(s => (decimal)s.Length));
        }

        [Fact]
        public void AverageOfNullableNumbersSkipsNulls() {
            Assert.Equal(2.0, new int?[] { 1, null, 3 }.Average());
            Assert.Equal(4.0, new[] { "4", "x" }.Average(s => s == "x" ? (double?)null : 4.0));
            // 16777216 + 1 + 1 = 16777218, and 16777218 / 3 = 5592406; in float, 16777216f + 1f
            // rounds back to 16777216f, so this expects the sum to be kept in a wider type.
            Assert.Equal(5592406f, new float?[] { 16777216f, 1f, 1f }.Average(x => x));
        }

        // Rules and error paths
        [Fact]
        public void EmptySequenceThrowsForPlainFormsAndGivesNullForNullableForms() {
            Assert.Throws<InvalidOperationException>(() => new int[0].Max());
            Assert.Throws<InvalidOperationException>(() => new string[0].Max());
            Assert.Throws<InvalidOperationException>(() => new int[0].Average());
            Assert.Null(new long?[0].Min());
            Assert.Null(new int?[0].Max());
            Assert.Null(new int?[0].Average());
            // An all-null input averages like an empty one and yields null.
            Assert.Null(new double?[] { null, null }.Average());
        }

        [Fact]
        public void AverageSumIsChecked() {
            // long.MaxValue + 1 overflows the running sum, which must throw instead of wrapping to
            // a negative value.
            Assert.Throws<OverflowException>(() => new[] { long.MaxValue, 1L }.Average());
        }

        [Fact]
        public void NullSourceOrSelectorThrows() {
            Assert.Throws<ArgumentNullException>(() => ((IEnumerable<int?>)null).Average());
            Assert.Throws<ArgumentNullException>(() => ((IEnumerable<string>)null).Max());
            Assert.Throws<ArgumentNullException>(() => new[] { "a" }.Min((Func<string, int?>)null));
        }

        [Fact]
        public void MaxThroughIComparableOnlyOrNeither() {
            Legacy big = new Legacy { N = 7 };
            Assert.Same(big, new[] { new Legacy { N = 2 }, big, new Legacy { N = 5 } }.Max());
            Assert.Null(new[] { new Plain(), new Plain() }.Max());
        }

        [Fact]
        public void NullFirstItemIsSkipped() {
            // A leading null must not become the starting value, so the minimum of 5 and 2 is 2.
            Assert.Equal(2L, new long?[] { null, 5, 2 }.Min());
            Assert.Equal(3m, new decimal?[] { null, 1m, 3m }.Max());
            Assert.Equal("b", new[] { null, "b", "a" }.Max());
            Assert.Null(new int?[] { null, null }.Max());
        }
    }
}
