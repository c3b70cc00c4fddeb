/*
 * Makes a HashSet serializable for Unity: contents are copied into the serialized keys list before
 * saving, and after loading the set is cleared and rebuilt from that list, so duplicate entries
 * collapse.
 */
using System.Collections.Generic;

namespace Alnolix.Unity.Core
{
    using UnityEngine;
    using System;

    [Serializable]
    public sealed class UniHashSet<TKey> :
        HashSet<TKey>, ISerializationCallbackReceiver
    {
        [SerializeField]
        List<TKey> keys = new List<TKey>();

        public UniHashSet() : base() { }

        public void OnBeforeSerialize()
        {
            keys.Clear();

            foreach (var k in this)
            {
                keys.Add(k);
            }
        }

        public void OnAfterDeserialize()
        {
            Clear();

            for (int i = 0; i < keys.Count; i++)
            {
                Add(keys[i]);
            }
        }
    }
}
