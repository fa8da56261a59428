/*
 * Null-checking combinators: each either calls a delegate with the object or returns null, a
 * fallback, or the none branch. Only ThrowIfNull is an extension method; Use disposes its argument
 * after the function returns or throws.
 */
using System;

namespace SELVEREN.Common
{
    public static class ObjectExtensions
    {
        public static TOut NullableFlatMap1<TIn, TOut>(TIn obj, Func<TIn, TOut> proc) where TOut : class
        {
            return obj == null ? null : proc(obj);
        }

        public static TOut? NullableFlatMap2<TIn, TOut>(TIn obj, Func<TIn, TOut?> proc) where TOut : struct
        {
            return obj == null ? null : proc(obj);
        }

        public static TOut NullableMatch<TObj, TOut>(TObj obj, Func<TObj, TOut> some, Func<TOut> none)
        {
            // For a non-nullable value type argument, obj != null is always true, so the some
            // branch runs; a Nullable<T> without a value counts as null.
            return obj != null ? some(obj) : none();
        }

        public static TOut NullableMatchNoArg<TOut>(object obj, Func<TOut> some, Func<TOut> none)
        {
            return obj != null ? some() : none();
        }

        public static void NullableMatchVoid<TObj>(TObj obj, Action<TObj> some, Action none)
        {
            if (obj != null)
            {
                some(obj);
            }
            else
            {
                none();
            }
        }

        public static TOut? NullableMap2<TObj, TOut>(TObj obj, Func<TObj, TOut> proc) where TOut : struct
        {
            return obj == null ? null : new TOut?(proc(obj));
        }

        public static T NullableOr<T>(T obj, T other) where T : class
        {
            return obj != null ? obj : other;
        }

        /// <summary>
        /// The exception is built by the caller before this check runs, even when obj is not null.
        /// </summary>
        public static void ThrowIfNull(this object obj, Exception ex)
        {
            if (obj == null)
            {
                throw ex;
            }
        }

        public static TOut Use<TUse, TOut>(TUse obj, Func<TUse, TOut> func) where TUse : IDisposable
        {
            // A null obj is allowed here; the using statement then skips Dispose.
            using (obj)
            {
                return func(obj);
            }
        }
    }
}
