/*
 * Evaluates a function while holding a lock on the given object, returning its result.
 */
using System;

namespace SELVEREN.Common
{
    public static class LockHelper
    {
        public static T LockExpression<T>(Func<T> action, object lockObject)
        {
            lock (lockObject)
            {
                return action();
            }
        }
    }
}
