/*
 * Option-style helpers over nullable value types: each propagates an empty input as null or a
 * fallback instead of calling the delegate. Map wraps a plain result, FlatMap takes a delegate
 * that may itself return null, And yields the second value only when the first has one, and Or
 * falls back to the second.
 */
using System;

namespace SELVEREN.Common
{
    public static class NullableExtensions
    {
        public static T? And<T>(this T? val, T? other) where T : struct
        {
            return val.HasValue ? other : null;
        }

        public static TOut? FlatMap<TIn, TOut>(this TIn? val, Func<TIn, TOut?> proc) where TIn : struct where TOut : struct
        {
            return val.HasValue ? proc.Invoke(val.Value) : null;
        }

        /// <summary>
        /// Not an extension method; it calls proc only when both inputs have values.
        /// </summary>
        public static TOut? FlatMap<TIn1, TIn2, TOut>(Func<TIn1, TIn2, TOut> proc, TIn1? val1, TIn2? val2) where TIn1 : struct where TIn2 : struct where TOut : struct
        {
            return val1.FlatMap(a => val2.FlatMap(b => (TOut?)proc(a, b)));
        }

        public static TOut MapToObject<TIn, TOut>(this TIn? val, Func<TIn, TOut> proc) where TIn : struct where TOut : class
        {
            return val.HasValue ? proc.Invoke(val.Value) : null;
        }

        public static TOut? Map<TIn, TOut>(this TIn? val, Func<TIn, TOut> proc) where TIn : struct where TOut : struct
        {
            return val.HasValue ? new TOut?(proc.Invoke(val.Value)) : null;
        }

        public static T? Or<T>(this T? val, T? other) where T : struct
        {
            return val.HasValue ? val : other;
        }

        public static T Or<T>(this T? val, T other) where T : struct
        {
            return val.HasValue ? val.Value : other;
        }
    }
}
