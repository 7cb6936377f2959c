/*
 * Extension methods compute Min, Max and Average over sequences, with overloads for int, long,
 * double, decimal and float, their nullable forms, and selector variants that project each element
 * first. Each method walks its source once with one enumerator or foreach, keeps a running value
 * in locals, and shares no state with any other method. The nullable Min, Max and Average
 * overloads skip null values and return null when nothing remains. The non-nullable Max and
 * Average overloads throw InvalidOperationException on an empty source. The generic Max overloads
 * choose between IComparable<T> and IComparable at run time, from the first non-null element.
 */
using System;
using System.Collections.Generic;
using PowerCollections;

namespace Dalrazo.Linq2 {
    public static partial class Enumerable {
        // Min
        public static int? Min<TSource>(this IEnumerable<TSource> source, Func<TSource, int?> selector) {
            // Seeds the running minimum from the first projected value, then folds in each later
            // one, calling the selector once per element in order. Example: projections {null, 3,
            // null, 1} give min null, then 3 (a null running value takes x), then 3 again (a null
            // x is ignored), then 1.
            if (source == null || selector == null) throw new ArgumentNullException();
            using (IEnumerator<TSource> e = source.GetEnumerator()) {
                // An empty source returns null instead of throwing, unlike the non-nullable Max
                // overloads below.
                if (!e.MoveNext()) return null;
                // The seed may be null. The else-if branch below replaces it with the first
                // projection that has a value.
                int? min = selector(e.Current);
                while (e.MoveNext()) {
                    int? x = selector(e.Current);
                    // There are three cases. If both have values, they are compared. If the
                    // running value is null, x replaces it, even when x is also null. If x alone
                    // is null, the running value is kept.
                    if (min.HasValue && x.HasValue)
                        min = Math.Min(min.Value, x.Value);
                    else if (!min.HasValue)
                        min = x;
                }
                // This is null only when the source is empty or every projection is null.
                return min;
            }
        }

        /// <summary>
        /// The same fold as the selector form, applied to the elements themselves. For example,
        /// {null, null} returns null and {5, null, 2} returns 2.
        /// </summary>
        public static long? Min(this IEnumerable<long?> source) {
            if (source == null) throw new ArgumentNullException();
            using (IEnumerator<long?> e = source.GetEnumerator()) {
                if (!e.MoveNext()) return null;
                // A leading null is allowed here. It stays until the first element with a value.
                long? min = e.Current;
                while (e.MoveNext()) {
                    long? x = e.Current;
                    if (min.HasValue && x.HasValue)
                        min = Math.Min(min.Value, x.Value);
                    else if (!min.HasValue)
                        min = x;
                }
                return min;
            }
        }

        /// <summary>
        /// The long? projection of the int? version. The selector runs exactly once for each
        /// element, including those that project to null.
        /// </summary>
        public static long? Min<TSource>(this IEnumerable<TSource> source, Func<TSource, long?> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            using (IEnumerator<TSource> e = source.GetEnumerator()) {
                if (!e.MoveNext()) return null;
                long? min = selector(e.Current);
                while (e.MoveNext()) {
                    long? x = selector(e.Current);
                    if (min.HasValue && x.HasValue)
                        min = Math.Min(min.Value, x.Value);
                    else if (!min.HasValue)
                        min = x;
                }
                return min;
            }
        }

        /// <summary>
        /// Math.Min on doubles returns NaN if either argument is NaN, so one NaN element makes the
        /// result NaN. Example: {2, NaN, 1} gives Math.Min(2, NaN) = NaN, then Math.Min(NaN, 1) =
        /// NaN.
        /// </summary>
        public static double? Min(this IEnumerable<double?> source) {
            if (source == null) throw new ArgumentNullException();
            using (IEnumerator<double?> e = source.GetEnumerator()) {
                if (!e.MoveNext()) return null;
                double? min = e.Current;
                while (e.MoveNext()) {
                    double? x = e.Current;
                    // The null checks run before Math.Min, so a null never reaches the comparison.
                    // A NaN value still does.
                    if (min.HasValue && x.HasValue)
                        min = Math.Min(min.Value, x.Value);
                    else if (!min.HasValue)
                        min = x;
                }
                return min;
            }
        }

        /// <summary>
        /// The selector form of the double? minimum. NaN projections propagate through Math.Min the
        /// same way, and null projections are skipped.
        /// </summary>
        public static double? Min<TSource>(this IEnumerable<TSource> source, Func<TSource, double?> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            using (IEnumerator<TSource> e = source.GetEnumerator()) {
                if (!e.MoveNext()) return null;
                double? min = selector(e.Current);
                while (e.MoveNext()) {
                    double? x = selector(e.Current);
                    if (min.HasValue && x.HasValue)
                        min = Math.Min(min.Value, x.Value);
                    else if (!min.HasValue)
                        min = x;
                }
                return min;
            }
        }

        /// <summary>
        /// Decimal comparison is exact and has no NaN, so the result is always one of the non-null
        /// input values, or null.
        /// </summary>
        public static decimal? Min(this IEnumerable<decimal?> source) {
            if (source == null) throw new ArgumentNullException();
            using (IEnumerator<decimal?> e = source.GetEnumerator()) {
                if (!e.MoveNext()) return null;
                decimal? min = e.Current;
                while (e.MoveNext()) {
                    decimal? x = e.Current;
                    if (min.HasValue && x.HasValue)
                        min = Math.Min(min.Value, x.Value);
                    else if (!min.HasValue)
                        min = x;
                }
                return min;
            }
        }

        /// <summary>
        /// The selector form of the decimal? minimum. It has the same null rules: an empty source
        /// or all-null projections give null.
        /// </summary>
        public static decimal? Min<TSource>(this IEnumerable<TSource> source, Func<TSource, decimal?> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            using (IEnumerator<TSource> e = source.GetEnumerator()) {
                if (!e.MoveNext()) return null;
                decimal? min = selector(e.Current);
                while (e.MoveNext()) {
                    decimal? x = selector(e.Current);
                    if (min.HasValue && x.HasValue)
                        min = Math.Min(min.Value, x.Value);
                    else if (!min.HasValue)
                        min = x;
                }
                return min;
            }
        }

        /// <summary>
        /// Math.Min on floats propagates NaN like the double overload. Nulls are skipped by the
        /// HasValue checks.
        /// </summary>
        public static float? Min(this IEnumerable<float?> source) {
            if (source == null) throw new ArgumentNullException();
            using (IEnumerator<float?> e = source.GetEnumerator()) {
                if (!e.MoveNext()) return null;
                float? min = e.Current;
                while (e.MoveNext()) {
                    float? x = e.Current;
                    if (min.HasValue && x.HasValue)
                        min = Math.Min(min.Value, x.Value);
                    else if (!min.HasValue)
                        min = x;
                }
                return min;
            }
        }

        /// <summary>
        /// The selector form of the float? minimum. Each element is projected once, and the first
        /// non-null projection becomes the running value.
        /// </summary>
        public static float? Min<TSource>(this IEnumerable<TSource> source, Func<TSource, float?> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            using (IEnumerator<TSource> e = source.GetEnumerator()) {
                if (!e.MoveNext()) return null;
                float? min = selector(e.Current);
                while (e.MoveNext()) {
                    float? x = selector(e.Current);
                    if (min.HasValue && x.HasValue)
                        min = Math.Min(min.Value, x.Value);
                    else if (!min.HasValue)
                        min = x;
                }
                return min;
            }
        }

        // Max
        public static TSource Max<TSource>(this IEnumerable<TSource> source) {
            // Returns the greatest element, judged by the comparison interface of the first
            // non-null element. Leading nulls are skipped. If every element is null, or the first
            // non-null element implements neither interface, default(TSource) is returned.
            if (source == null) throw new ArgumentNullException();
            using (IEnumerator<TSource> e = source.GetEnumerator()) {
                // An empty source throws. A non-empty source whose elements are all null does not
                // throw: it falls through to the default return.
                if (!e.MoveNext()) throw new InvalidOperationException();
                TSource value = e.Current;
                while (value == null && e.MoveNext()) value = e.Current;
                // The generic interface is tried first. The non-generic IComparable branch is used
                // only when it is absent. The type test fails for null, which is how the all-null
                // case reaches the default return.
                if (value is IComparable<TSource>) {
                    IComparable<TSource> comparable = value as IComparable<TSource>;
                    while (e.MoveNext()) {
                        TSource x = e.Current;
                        // The running value is replaced only when it compares strictly less than
                        // x, so among equal elements the earliest one is kept. Example: {"b", "c",
                        // "c"} keeps the first "c".
                        if (comparable.CompareTo(x) < 0)
                            comparable = x as IComparable<TSource>;
                    }
                    // The running value was assigned only from elements of the sequence, so
                    // casting it back to TSource returns that element.
                    return (TSource)comparable;
                }
                else if (value is IComparable) {
                    // The non-generic path passes each x to CompareTo(object), which boxes x when
                    // TSource is a value type. Replacement again happens only on a strictly
                    // greater x.
                    IComparable comparable = value as IComparable;
                    while (e.MoveNext()) {
                        TSource x = e.Current;
                        if (comparable.CompareTo(x) < 0)
                            comparable = x as IComparable;
                    }
                    return (TSource)comparable;
                }
                else return default(TSource);
            }
        }

        /// <summary>
        /// The same algorithm as the element form, run on selector results. The selector is called
        /// once per element, including for the leading elements whose projection is null and is
        /// skipped.
        /// </summary>
        public static TResult Max<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            using (IEnumerator<TSource> e = source.GetEnumerator()) {
                if (!e.MoveNext()) throw new InvalidOperationException();
                // The comparison interface is taken from the first non-null projection, not from
                // the source elements.
                TResult value = selector(e.Current);
                while (value == null && e.MoveNext()) value = selector(e.Current);
                // Tests the projected value, so TResult decides the branch. A projection that is
                // null throughout falls to default(TResult).
                if (value is IComparable<TResult>) {
                    IComparable<TResult> comparable = value as IComparable<TResult>;
                    while (e.MoveNext()) {
                        TResult x = selector(e.Current);
                        // A strict less-than keeps the first of several equal projections, so
                        // later ties never replace it.
                        if (comparable.CompareTo(x) < 0)
                            comparable = x as IComparable<TResult>;
                    }
                    return (TResult)comparable;
                }
                else if (value is IComparable) {
                    IComparable comparable = value as IComparable;
                    while (e.MoveNext()) {
                        TResult x = selector(e.Current);
                        if (comparable.CompareTo(x) < 0)
                            comparable = x as IComparable;
                    }
                    return (TResult)comparable;
                }
                else return default(TResult);
            }
        }

        /// <summary>
        /// Seeds with the first element and folds Math.Max over the rest. Example: {3, 7, 5} gives
        /// 3, then 7, then 7. An empty source throws InvalidOperationException.
        /// </summary>
        public static int Max(this IEnumerable<int> source) {
            if (source == null) throw new ArgumentNullException();
            using (IEnumerator<int> e = source.GetEnumerator()) {
                if (!e.MoveNext()) throw new InvalidOperationException();
                int max = e.Current;
                while (e.MoveNext())
                    max = Math.Max(max, e.Current);
                return max;
            }
        }

        /// <summary>
        /// The selector form: the first projection seeds the maximum and each later projection is
        /// folded in with Math.Max.
        /// </summary>
        public static int Max<TSource>(this IEnumerable<TSource> source, Func<TSource, int> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            using (IEnumerator<TSource> e = source.GetEnumerator()) {
                if (!e.MoveNext()) throw new InvalidOperationException();
                int max = selector(e.Current);
                while (e.MoveNext()) {
                    int x = selector(e.Current);
                    max = Math.Max(max, x);
                }
                return max;
            }
        }

        /// <summary>
        /// The long version of the element-only maximum. An empty source throws, and a single
        /// element is returned as is.
        /// </summary>
        public static long Max(this IEnumerable<long> source) {
            if (source == null) throw new ArgumentNullException();
            using (IEnumerator<long> e = source.GetEnumerator()) {
                if (!e.MoveNext()) throw new InvalidOperationException();
                long max = e.Current;
                while (e.MoveNext())
                    max = Math.Max(max, e.Current);
                return max;
            }
        }

        /// <summary>
        /// Projects each element to long once and keeps the largest projection. Empty input throws
        /// before the selector is ever called.
        /// </summary>
        public static long Max<TSource>(this IEnumerable<TSource> source, Func<TSource, long> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            using (IEnumerator<TSource> e = source.GetEnumerator()) {
                if (!e.MoveNext()) throw new InvalidOperationException();
                long max = selector(e.Current);
                while (e.MoveNext()) {
                    long x = selector(e.Current);
                    max = Math.Max(max, x);
                }
                return max;
            }
        }

        /// <summary>
        /// Math.Max on doubles returns NaN when either argument is NaN, so any NaN in the source
        /// makes the result NaN.
        /// </summary>
        public static double Max(this IEnumerable<double> source) {
            if (source == null) throw new ArgumentNullException();
            using (IEnumerator<double> e = source.GetEnumerator()) {
                if (!e.MoveNext()) throw new InvalidOperationException();
                double max = e.Current;
                while (e.MoveNext())
                    max = Math.Max(max, e.Current);
                return max;
            }
        }

        /// <summary>
        /// The selector form of the double maximum. A NaN projection likewise forces a NaN result.
        /// </summary>
        public static double Max<TSource>(this IEnumerable<TSource> source, Func<TSource, double> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            using (IEnumerator<TSource> e = source.GetEnumerator()) {
                if (!e.MoveNext()) throw new InvalidOperationException();
                double max = selector(e.Current);
                while (e.MoveNext()) {
                    double x = selector(e.Current);
                    max = Math.Max(max, x);
                }
                return max;
            }
        }

        /// <summary>
        /// Decimal maximum. Comparisons are exact, so the result is always one of the elements.
        /// </summary>
        public static decimal Max(this IEnumerable<decimal> source) {
            if (source == null) throw new ArgumentNullException();
            using (IEnumerator<decimal> e = source.GetEnumerator()) {
                if (!e.MoveNext()) throw new InvalidOperationException();
                decimal max = e.Current;
                while (e.MoveNext())
                    max = Math.Max(max, e.Current);
                return max;
            }
        }

        /// <summary>
        /// The selector form of the decimal maximum. Empty input throws InvalidOperationException.
        /// </summary>
        public static decimal Max<TSource>(this IEnumerable<TSource> source, Func<TSource, decimal> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            using (IEnumerator<TSource> e = source.GetEnumerator()) {
                if (!e.MoveNext()) throw new InvalidOperationException();
                decimal max = selector(e.Current);
                while (e.MoveNext()) {
                    decimal x = selector(e.Current);
                    max = Math.Max(max, x);
                }
                return max;
            }
        }

        /// <summary>
        /// Float maximum. As with double, Math.Max lets a NaN element make the result NaN.
        /// </summary>
        public static float Max(this IEnumerable<float> source) {
            if (source == null) throw new ArgumentNullException();
            using (IEnumerator<float> e = source.GetEnumerator()) {
                if (!e.MoveNext()) throw new InvalidOperationException();
                float max = e.Current;
                while (e.MoveNext())
                    max = Math.Max(max, e.Current);
                return max;
            }
        }

        /// <summary>
        /// The selector form of the float maximum. The selector is called once per element, in
        /// enumeration order.
        /// </summary>
        public static float Max<TSource>(this IEnumerable<TSource> source, Func<TSource, float> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            using (IEnumerator<TSource> e = source.GetEnumerator()) {
                if (!e.MoveNext()) throw new InvalidOperationException();
                float max = selector(e.Current);
                while (e.MoveNext()) {
                    float x = selector(e.Current);
                    max = Math.Max(max, x);
                }
                return max;
            }
        }

        /// <summary>
        /// Nullable maximum, mirroring the nullable Min overloads. Empty input or all-null input
        /// returns null, and nulls after the first value are ignored.
        /// </summary>
        public static int? Max(this IEnumerable<int?> source) {
            if (source == null) throw new ArgumentNullException();
            using (IEnumerator<int?> e = source.GetEnumerator()) {
                if (!e.MoveNext()) return null;
                int? max = e.Current;
                while (e.MoveNext()) {
                    int? x = e.Current;
                    // Example: {null, 4, null, 9} gives max null, then 4, then 4 (a null x is
                    // ignored), then 9.
                    if (max.HasValue && x.HasValue)
                        max = Math.Max(max.Value, x.Value);
                    else if (!max.HasValue)
                        max = x;
                }
                return max;
            }
        }

        /// <summary>
        /// The selector form of the int? maximum. Null projections are skipped once a value has
        /// been seen.
        /// </summary>
        public static int? Max<TSource>(this IEnumerable<TSource> source, Func<TSource, int?> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            using (IEnumerator<TSource> e = source.GetEnumerator()) {
                if (!e.MoveNext()) return null;
                int? max = selector(e.Current);
                while (e.MoveNext()) {
                    int? x = selector(e.Current);
                    if (max.HasValue && x.HasValue)
                        max = Math.Max(max.Value, x.Value);
                    else if (!max.HasValue)
                        max = x;
                }
                return max;
            }
        }

        /// <summary>
        /// The long? maximum over the elements themselves. It uses the same three-way null rule as
        /// the int? version.
        /// </summary>
        public static long? Max(this IEnumerable<long?> source) {
            if (source == null) throw new ArgumentNullException();
            using (IEnumerator<long?> e = source.GetEnumerator()) {
                if (!e.MoveNext()) return null;
                long? max = e.Current;
                while (e.MoveNext()) {
                    long? x = e.Current;
                    if (max.HasValue && x.HasValue)
                        max = Math.Max(max.Value, x.Value);
                    else if (!max.HasValue)
                        max = x;
                }
                return max;
            }
        }

        /// <summary>
        /// The selector form of the long? maximum. Empty input returns null rather than throwing.
        /// </summary>
        public static long? Max<TSource>(this IEnumerable<TSource> source, Func<TSource, long?> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            using (IEnumerator<TSource> e = source.GetEnumerator()) {
                if (!e.MoveNext()) return null;
                long? max = selector(e.Current);
                while (e.MoveNext()) {
                    long? x = selector(e.Current);
                    if (max.HasValue && x.HasValue)
                        max = Math.Max(max.Value, x.Value);
                    else if (!max.HasValue)
                        max = x;
                }
                return max;
            }
        }

        /// <summary>
        /// The double? maximum. Nulls are skipped, but a NaN value propagates through Math.Max.
        /// </summary>
        public static double? Max(this IEnumerable<double?> source) {
            if (source == null) throw new ArgumentNullException();
            using (IEnumerator<double?> e = source.GetEnumerator()) {
                if (!e.MoveNext()) return null;
                double? max = e.Current;
                while (e.MoveNext()) {
                    double? x = e.Current;
                    if (max.HasValue && x.HasValue)
                        max = Math.Max(max.Value, x.Value);
                    else if (!max.HasValue)
                        max = x;
                }
                return max;
            }
        }

        /// <summary>
        /// The selector form of the double? maximum, with the same null and NaN behaviour.
        /// </summary>
        public static double? Max<TSource>(this IEnumerable<TSource> source, Func<TSource, double?> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            using (IEnumerator<TSource> e = source.GetEnumerator()) {
                if (!e.MoveNext()) return null;
                double? max = selector(e.Current);
                while (e.MoveNext()) {
                    double? x = selector(e.Current);
                    if (max.HasValue && x.HasValue)
                        max = Math.Max(max.Value, x.Value);
                    else if (!max.HasValue)
                        max = x;
                }
                return max;
            }
        }

        /// <summary>
        /// The decimal? maximum. The result is null or one of the non-null values.
        /// </summary>
        public static decimal? Max(this IEnumerable<decimal?> source) {
            if (source == null) throw new ArgumentNullException();
            using (IEnumerator<decimal?> e = source.GetEnumerator()) {
                if (!e.MoveNext()) return null;
                decimal? max = e.Current;
                while (e.MoveNext()) {
                    decimal? x = e.Current;
                    if (max.HasValue && x.HasValue)
                        max = Math.Max(max.Value, x.Value);
                    else if (!max.HasValue)
                        max = x;
                }
                return max;
            }
        }

        /// <summary>
        /// The selector form of the decimal? maximum.
        /// </summary>
        public static decimal? Max<TSource>(this IEnumerable<TSource> source, Func<TSource, decimal?> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            using (IEnumerator<TSource> e = source.GetEnumerator()) {
                if (!e.MoveNext()) return null;
                decimal? max = selector(e.Current);
                while (e.MoveNext()) {
                    decimal? x = selector(e.Current);
                    if (max.HasValue && x.HasValue)
                        max = Math.Max(max.Value, x.Value);
                    else if (!max.HasValue)
                        max = x;
                }
                return max;
            }
        }

        /// <summary>
        /// The float? maximum. Nulls are skipped and NaN propagates.
        /// </summary>
        public static float? Max(this IEnumerable<float?> source) {
            if (source == null) throw new ArgumentNullException();
            using (IEnumerator<float?> e = source.GetEnumerator()) {
                if (!e.MoveNext()) return null;
                float? max = e.Current;
                while (e.MoveNext()) {
                    float? x = e.Current;
                    if (max.HasValue && x.HasValue)
                        max = Math.Max(max.Value, x.Value);
                    else if (!max.HasValue)
                        max = x;
                }
                return max;
            }
        }

        /// <summary>
        /// The selector form of the float? maximum. It returns null for empty input or all-null
        /// projections.
        /// </summary>
        public static float? Max<TSource>(this IEnumerable<TSource> source, Func<TSource, float?> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            using (IEnumerator<TSource> e = source.GetEnumerator()) {
                if (!e.MoveNext()) return null;
                float? max = selector(e.Current);
                while (e.MoveNext()) {
                    float? x = selector(e.Current);
                    if (max.HasValue && x.HasValue)
                        max = Math.Max(max.Value, x.Value);
                    else if (!max.HasValue)
                        max = x;
                }
                return max;
            }
        }

        // Average
        public static double Average(this IEnumerable<int> source) {
            // Sums the int values into a long and divides by the count as a double. Example: {1,
            // 2, 4} gives sum 7, count 3 and result 2.333…
            if (source == null) throw new ArgumentNullException();
            // A long total holds sums of ints beyond the int range. For example, two int.MaxValue
            // values sum to 4294967294 without trouble.
            long sum = 0;
            long count = 0;
            foreach (int x in source) {
                // Checked arithmetic makes a long overflow of the sum or the count throw
                // OverflowException rather than wrap around silently.
                checked { sum += x; count++; }
            }
            // The count is tested after the loop, so an empty source throws instead of dividing
            // zero by zero.
            if (count == 0) throw new InvalidOperationException();
            // Casting sum to double first forces floating-point division. Example: {1, 2} gives
            // 1.5 rather than the integer quotient 1.
            return ((double)sum) / count;
        }

        /// <summary>
        /// The selector form of the int average. Each projection is added to the checked long
        /// total, and empty input throws.
        /// </summary>
        public static double Average<TSource>(this IEnumerable<TSource> source, Func<TSource, int> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            long sum = 0;
            long count = 0;
            foreach (TSource x in source) {
                checked { sum += selector(x); count++; }
            }
            if (count == 0) throw new InvalidOperationException();
            return ((double)sum) / count;
        }

        /// <summary>
        /// Long inputs are summed in a long under checked arithmetic, so a total past the long
        /// range throws OverflowException.
        /// </summary>
        public static double Average(this IEnumerable<long> source) {
            if (source == null) throw new ArgumentNullException();
            long sum = 0;
            long count = 0;
            foreach (long x in source) {
                checked { sum += x; count++; }
            }
            if (count == 0) throw new InvalidOperationException();
            return ((double)sum) / count;
        }

        /// <summary>
        /// The selector form of the long average, with the same checked total and the same
        /// empty-source exception.
        /// </summary>
        public static double Average<TSource>(this IEnumerable<TSource> source, Func<TSource, long> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            long sum = 0;
            long count = 0;
            foreach (TSource x in source) {
                checked { sum += selector(x); count++; }
            }
            if (count == 0) throw new InvalidOperationException();
            return ((double)sum) / count;
        }

        /// <summary>
        /// Double values are summed directly. No checked block is used, so the total follows
        /// floating-point rules, including infinity and NaN.
        /// </summary>
        public static double Average(this IEnumerable<double> source) {
            if (source == null) throw new ArgumentNullException();
            double sum = 0;
            long count = 0;
            foreach (double x in source) {
                sum += x; count++;
            }
            if (count == 0) throw new InvalidOperationException();
            return sum / count;
        }

        /// <summary>
        /// The selector form of the double average. The long count is converted to double for the
        /// final division.
        /// </summary>
        public static double Average<TSource>(this IEnumerable<TSource> source, Func<TSource, double> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            double sum = 0;
            long count = 0;
            foreach (TSource x in source) {
                sum += selector(x); count++;
            }
            if (count == 0) throw new InvalidOperationException();
            return sum / count;
        }

        /// <summary>
        /// The decimal average keeps the total and the result in decimal. A decimal addition that
        /// exceeds the decimal range throws OverflowException.
        /// </summary>
        public static decimal Average(this IEnumerable<decimal> source) {
            if (source == null) throw new ArgumentNullException();
            decimal sum = 0;
            long count = 0;
            foreach (decimal x in source) {
                checked { sum += x; count++; }
            }
            if (count == 0) throw new InvalidOperationException();
            return sum / count;
        }

        /// <summary>
        /// The selector form of the decimal average. The long count converts implicitly to decimal
        /// for the division.
        /// </summary>
        public static decimal Average<TSource>(this IEnumerable<TSource> source, Func<TSource, decimal> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            decimal sum = 0;
            long count = 0;
            foreach (TSource x in source) {
                checked { sum += selector(x); count++; }
            }
            if (count == 0) throw new InvalidOperationException();
            return sum / count;
        }

        /// <summary>
        /// Float inputs are accumulated in a double, so the running total keeps more precision than
        /// a float sum would.
        /// </summary>
        public static float Average(this IEnumerable<float> source) {
            if (source == null) throw new ArgumentNullException();
            double sum = 0;
            long count = 0;
            foreach (float x in source) {
                checked { sum += x; count++; }
            }
            if (count == 0) throw new InvalidOperationException();
            // The cast applies to sum before the division, so a float is divided by the count and
            // the result is a float. Example: {1.5f, 2.5f} gives (float)4.0 / 2 = 2f.
            return (float)sum / count;
        }

        /// <summary>
        /// The selector form of the float average. It also sums in double and narrows to float
        /// before dividing.
        /// </summary>
        public static float Average<TSource>(this IEnumerable<TSource> source, Func<TSource, float> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            double sum = 0;
            long count = 0;
            foreach (TSource x in source) {
                checked { sum += selector(x); count++; }
            }
            if (count == 0) throw new InvalidOperationException();
            return (float)sum / count;
        }

        /// <summary>
        /// Only non-null values add to the sum and the count. Example: {null, 2, 4} gives sum 6,
        /// count 2 and result 3.0.
        /// </summary>
        public static double? Average(this IEnumerable<int?> source) {
            if (source == null) throw new ArgumentNullException();
            long sum = 0;
            long count = 0;
            foreach (int? x in source) {
                // Skipping nulls keeps them out of the count, so they do not pull the average
                // toward zero.
                if (x.HasValue) {
                    checked { sum += x.Value; count++; }
                }
            }
            // With no non-null values, the result is null instead of an exception.
            if (count == 0) return null;
            return ((double)sum) / count;
        }

        /// <summary>
        /// The selector form of the nullable int average. A projection that is null contributes to
        /// neither the sum nor the count.
        /// </summary>
        public static double? Average<TSource>(this IEnumerable<TSource> source, Func<TSource, int?> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            long sum = 0;
            long count = 0;
            foreach (TSource x in source) {
                int? value = selector(x);
                if (value.HasValue) {
                    checked { sum += value.Value; count++; }
                }
            }
            if (count == 0) return null;
            return ((double)sum) / count;
        }

        /// <summary>
        /// The long? average. Non-null values accumulate in a checked long, and the result is null
        /// when there are none.
        /// </summary>
        public static double? Average(this IEnumerable<long?> source) {
            if (source == null) throw new ArgumentNullException();
            long sum = 0;
            long count = 0;
            foreach (long? x in source) {
                if (x.HasValue) {
                    checked { sum += x.Value; count++; }
                }
            }
            if (count == 0) return null;
            return ((double)sum) / count;
        }

        /// <summary>
        /// The selector form of the long? average. The selector runs once per element, whether or
        /// not its result is null.
        /// </summary>
        public static double? Average<TSource>(this IEnumerable<TSource> source, Func<TSource, long?> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            long sum = 0;
            long count = 0;
            foreach (TSource x in source) {
                long? value = selector(x);
                if (value.HasValue) {
                    checked { sum += value.Value; count++; }
                }
            }
            if (count == 0) return null;
            return ((double)sum) / count;
        }

        /// <summary>
        /// The double? average. Null values are skipped and the result is null when no values
        /// remain.
        /// </summary>
        public static double? Average(this IEnumerable<double?> source) {
            if (source == null) throw new ArgumentNullException();
            double sum = 0;
            long count = 0;
            foreach (double? x in source) {
                if (x.HasValue) {
                    sum += x.Value; count++;
                }
            }
            if (count == 0) return null;
            return sum / count;
        }

        /// <summary>
        /// The selector form of the double? average, summing only the non-null projections.
        /// </summary>
        public static double? Average<TSource>(this IEnumerable<TSource> source, Func<TSource, double?> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            double sum = 0;
            long count = 0;
            foreach (TSource x in source) {
                double? value = selector(x);
                if (value.HasValue) {
                    sum += value.Value; count++;
                }
            }
            if (count == 0) return null;
            return sum / count;
        }

        /// <summary>
        /// The decimal? average. The sum and the division stay in decimal, and an all-null or empty
        /// source returns null.
        /// </summary>
        public static decimal? Average(this IEnumerable<decimal?> source) {
            if (source == null) throw new ArgumentNullException();
            decimal sum = 0;
            long count = 0;
            foreach (decimal? x in source) {
                if (x.HasValue) {
                    sum += x.Value; count++;
                }
            }
            if (count == 0) return null;
            return sum / count;
        }

        /// <summary>
        /// The selector form of the decimal? average.
        /// </summary>
        public static decimal? Average<TSource>(this IEnumerable<TSource> source, Func<TSource, decimal?> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            decimal sum = 0;
            long count = 0;
            foreach (TSource x in source) {
                decimal? value = selector(x);
                if (value.HasValue) {
                    sum += value.Value; count++;
                }
            }
            if (count == 0) return null;
            return sum / count;
        }

        /// <summary>
        /// The float? average. It returns double?, but the division is done on (float)sum, so the
        /// value has float precision before it widens to double.
        /// </summary>
        public static double? Average(this IEnumerable<float?> source) {
            if (source == null) throw new ArgumentNullException();
            double sum = 0;
            long count = 0;
            foreach (float? x in source) {
                if (x.HasValue) {
                    checked { sum += x.Value; count++; }
                }
            }
            if (count == 0) return null;
            return (float)sum / count;
        }

        /// <summary>
        /// The selector form of the float? average. It sums in double and returns the float
        /// quotient, or null when no projection has a value.
        /// </summary>
        public static float? Average<TSource>(this IEnumerable<TSource> source, Func<TSource, float?> selector) {
            if (source == null || selector == null) throw new ArgumentNullException();
            double sum = 0;
            long count = 0;
            foreach (TSource x in source) {
                float? value = selector(x);
                if (value.HasValue) {
                    checked { sum += value.Value; count++; }
                }
            }
            if (count == 0) return null;
            return (float)sum / count;
        }
    }
}
