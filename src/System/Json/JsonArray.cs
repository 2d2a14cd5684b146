using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Json {
    /// <summary>
    /// A JSON array. Enumeration gives the values in order; a JSON null among them is a null
    /// reference.
    /// </summary>
    public class JsonArray : JsonValue, IEnumerable<JsonValue> {
        List<JsonValue> list;

        public JsonArray (IEnumerable<JsonValue> items)
        {
            if (items == null)
                throw new ArgumentNullException ("items");

            list = new List<JsonValue> (items);
        }

        public override JsonType JsonType {
            get { return JsonType.Array; }
        }

        public IEnumerator<JsonValue> GetEnumerator ()
        {
            return list.GetEnumerator ();
        }

        IEnumerator IEnumerable.GetEnumerator ()
        {
            return list.GetEnumerator ();
        }

        /// <summary>
        /// Writes the values as [a, b], with the literal null for a null value.
        /// </summary>
        public override void Save (Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException ("stream");

            stream.WriteByte ((byte)'[');
            for (var i = 0; i < list.Count; i++) {
                if (i > 0) {
                    stream.WriteByte ((byte)',');
                    stream.WriteByte ((byte)' ');
                }
                if (list [i] == null) {
                    stream.WriteByte ((byte)'n');
                    stream.WriteByte ((byte)'u');
                    stream.WriteByte ((byte)'l');
                    stream.WriteByte ((byte)'l');
                }
                else
                    list [i].Save (stream);
            }
            stream.WriteByte ((byte)']');
        }
    }
}
