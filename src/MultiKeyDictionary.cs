/*
 * Stores values under two keys, each outer key owning an inner dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

/********************************
 * 1-Key - 2-Key Based Dictionary 
 ********************************/

public class MultiKeyDictionary<T1, T2, T3> : Dictionary<T1, Dictionary<T2, T3>>
{
    public MultiKeyDictionary() : base() { }

    new public Dictionary<T2, T3> this[T1 key]
    {
        get
        {
            // Reading an absent outer key adds an empty inner dictionary, so it never throws but
            // grows the map.
            if (!ContainsKey(key)) Add(key, new Dictionary<T2, T3>());
            Dictionary<T2,T3> temp;
            TryGetValue(key, out temp);
            return temp;
        }
    }

    public bool ContainsKey(T1 key1, T2 key2)
    {
        Dictionary<T2, T3> temp;
        TryGetValue(key1, out temp);
        // A missing outer key adds nothing here.
        if (temp == null) return false;
        return temp.ContainsKey(key2);
    }
}
