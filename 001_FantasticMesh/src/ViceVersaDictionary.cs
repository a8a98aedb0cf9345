/*
 * Maps a type to itself and keeps a reverse map in step through Add and the indexer setter. This
 * lets a value be looked up to its key, and lets chains of mappings be followed to their last link
 * in either direction.
 */
using System.Collections.Generic;

namespace FantasticMesh {
    public class ViceVersaDictionary<TKeyValue>: Dictionary<TKeyValue,TKeyValue>  {
        
        private Dictionary<TKeyValue,TKeyValue> BackwardDictionary = new Dictionary<TKeyValue,TKeyValue>();
        
        /// <summary>
        /// Throws ArgumentException when the key is already in the forward map or the value is
        /// already in the reverse map.
        /// </summary>
        public new void Add(TKeyValue key, TKeyValue value) {
            base.Add(key, value);
            BackwardDictionary.Add(value, key);
        }

        public new TKeyValue this[TKeyValue key] {
            get { return base[key]; }
            // Overwriting a key leaves the old value's reverse entry in place.
            set { base[key] = value;  BackwardDictionary[value]=key; }
        }

        public TKeyValue GetValueKey(TKeyValue value) {
            return BackwardDictionary[value];
        }

        /// <summary>
        /// Follows key→value links until a lookup fails. Example: with 1→2 and 2→3, starting from 1
        /// gives 3. A key with no entry returns default.
        /// </summary>
        public TKeyValue GetLastChainedValue(TKeyValue key) {
            TKeyValue val=default(TKeyValue) ,oldval = default(TKeyValue);
            while(TryGetValue(key, out val)) {
                oldval = val; key = val;
            }
            return oldval;
        }

        public TKeyValue GetLastChainedKey(TKeyValue value) {
            TKeyValue val = default(TKeyValue), oldval = default(TKeyValue);
            while (BackwardDictionary.TryGetValue(value, out val)) {
                oldval = val; value = val;
            }
            return oldval;
        }
    }
}
