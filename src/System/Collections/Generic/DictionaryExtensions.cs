namespace System.Collections.Generic
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Adds the key, or replaces its value if it is already there.
        /// </summary>
        public static void Override<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }
    }
}
