/*
 * Carries the new and old value of a change to event handlers; the constructor takes the new value
 * first.
 */
using System;

namespace SELVEREN.Common
{
    public class ValueChangedEventArgs<T> : EventArgs
    {
        public ValueChangedEventArgs(T newValue, T oldValue)
        {
            NewValue = newValue;
            OldValue = oldValue;
        }

        public T NewValue { get; set; }
        public T OldValue { get; set; }
    }
}
