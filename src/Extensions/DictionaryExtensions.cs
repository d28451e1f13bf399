/*
 * Adds single-lookup read-or-insert and update-if-present to Dictionary through CollectionsMarshal
 * refs, which point straight into the dictionary's value slot.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Lorvevia.Core.Extensions
{
    public static class DictionaryExtensions
    {
        public static TValue GetOrAdd<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            // A missing key is inserted with default(TValue), and valueRef points at that new
            // slot.
            ref var valueRef = ref CollectionsMarshal.GetValueRefOrAddDefault(dictionary, key, out var exists);

            if (exists)
            {
                return valueRef;
            }

            // Overwrites the default placeholder inserted above.
            valueRef = value;
            return value;
        }

        public static bool TryUpdate<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            // A missing key gives a null ref. Nothing is added, and the method returns false.
            ref var valueRef = ref CollectionsMarshal.GetValueRefOrNullRef(dictionary, key);
            if(Unsafe.IsNullRef(ref valueRef)) {
                return false;
            }
            valueRef = value;
            return true;
        }
    }
}
