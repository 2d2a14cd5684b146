/*
 * Keeps a JSON object's members in a SortedDictionary ordered by ordinal string comparison and
 * exposes them through IDictionary, so enumeration, Keys, Values and Save all see members in that
 * order. Constructors and AddRange go through the dictionary's Add, which rejects duplicate keys,
 * while the indexer setter replaces an existing value. Save writes the members as JSON text to a
 * stream, escaping each key and handing each non-null value to that value's own Save.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace System.Json {
    public class JsonObject : JsonValue, IDictionary<string, JsonValue> {
        /// <summary>
        /// Ordinal comparison sorts keys by UTF-16 code unit, so "B" comes before "a" whatever the
        /// culture; Save writes members in this order.
        /// </summary>
        SortedDictionary<string, JsonValue> map;

        /// <summary>
        /// With no arguments the object starts empty; an explicit null array is also accepted and
        /// leaves it empty, unlike the IEnumerable overload, which throws.
        /// </summary>
        public JsonObject (params KeyValuePair<string, JsonValue>[] items)
        {
            map = new SortedDictionary<string, JsonValue> (StringComparer.Ordinal);
            
            if (items != null)
                AddRange (items);
        }

        public JsonObject (IEnumerable<KeyValuePair<string, JsonValue>> items)
        {
            if (items == null)
                throw new ArgumentNullException ("items");
            
            map = new SortedDictionary<string, JsonValue> (StringComparer.Ordinal);
            AddRange (items);
        }

        public override int Count {
            get { return map.Count; }
        }
    
        public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator ()
        {
            return map.GetEnumerator ();
        }  

        IEnumerator IEnumerable.GetEnumerator ()
        {
            return map.GetEnumerator ();
        }

        /// <summary>
        /// Setting an existing key overwrites its value, whereas Add throws; reading a missing key
        /// throws KeyNotFoundException.
        /// </summary>
        public sealed override JsonValue this [string key] {
            get {
                return map [key];
            }
            set {
                map [key] = value;
            }
        }

        public override JsonType JsonType {
            get {
                return JsonType.Object;
            }
        }

        public ICollection<string> Keys {
            get {
                return map.Keys;
            }
        }

        public ICollection<JsonValue> Values {
            get {
                return map.Values;
            }
        }

        public void Add (string key, JsonValue value)
        {
            if (key == null)
                throw new ArgumentNullException ("key");
            
            map.Add (key, value);
        }
    
        public void Add (KeyValuePair<string, JsonValue> pair)
        {
            Add (pair.Key, pair.Value);
        }

        /// <summary>
        /// Adds straight to the map, so a duplicate key, whether against existing members or within
        /// items, throws ArgumentException, and the members added before it stay in place.
        /// </summary>
        public void AddRange (IEnumerable<KeyValuePair<string, JsonValue>> items)
        {
            if (items == null)
                throw new ArgumentNullException ("items");

            foreach (var item in items)
                map.Add (item.Key, item.Value);
        }

        public void AddRange (params KeyValuePair<string, JsonValue>[] items)
        {
            // The cast selects the IEnumerable overload instead of calling this one again.
            AddRange ((IEnumerable<KeyValuePair<string, JsonValue>>) items);
        }
    
        public void Clear ()
        {
            map.Clear ();
        }

        /// <summary>
        /// Matches only when both the key and the value equal the given pair.
        /// </summary>
        bool ICollection<KeyValuePair<string, JsonValue>>.Contains (KeyValuePair<string, JsonValue> item)
        {
            return ((IDictionary<string, JsonValue>) map).Contains (item);
        }

        /// <summary>
        /// Removes the entry only when its stored value also equals the pair's value.
        /// </summary>
        bool ICollection<KeyValuePair<string, JsonValue>>.Remove (KeyValuePair<string, JsonValue> item)
        {
            return ((IDictionary<string, JsonValue>) map).Remove (item);
        }

        public override bool ContainsKey (string key)
        {
            if (key == null)
                throw new ArgumentNullException ("key");
                
            return map.ContainsKey (key);
        }
    
        public void CopyTo (KeyValuePair<string, JsonValue> [] array, int arrayIndex)
        {
            ((IDictionary<string, JsonValue>) map).CopyTo (array, arrayIndex);
        }

        public bool Remove (string key)
        {
            if (key == null)
                throw new ArgumentNullException ("key");
                
            return map.Remove (key);
        }
        
        bool ICollection<KeyValuePair<string, JsonValue>>.IsReadOnly {
            get { return false; }
        }
        
        public override void Save (Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException ("stream");
        
            // For keys a and b with b null, the output is {"a": followed by a's own output, then ,
            // "b": null}, with ", " between members and ": " after each key.
            stream.WriteByte ((byte)'{');
        
            var first = true;
            foreach (var pair in map) 
            {
                if (!first) {
                    stream.WriteByte ((byte)',');
                    stream.WriteByte ((byte)' ');
                }
                first = false;

                stream.WriteByte ((byte)'"');
                // Keys are escaped and then encoded as UTF-8, so a non-ASCII key produces
                // multi-byte sequences.
                var buff = Encoding.UTF8.GetBytes (EscapeString (pair.Key));
                stream.Write (buff, 0, buff.Length);
                stream.WriteByte ((byte)'"');
                
                stream.WriteByte ((byte)':');
                stream.WriteByte ((byte)' ');
                // A member stored with a null value, which Add and the indexer allow, is written
                // as the literal null.
                if (pair.Value == null) {
                    stream.WriteByte ((byte)'n');
                    stream.WriteByte ((byte)'u');
                    stream.WriteByte ((byte)'l');
                    stream.WriteByte ((byte)'l');
                }
                else
                    pair.Value.Save (stream);
            }
            
            stream.WriteByte ((byte)'}');
        }
    
        public bool TryGetValue (string key, out JsonValue value)
        {
            return map.TryGetValue (key, out value);
        }       
    }
}
