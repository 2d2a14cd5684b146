/*
 * Parses JSON text into a tree of nodes and writes nodes back out as text. Parse drives a
 * recursive-descent reader in which every helper shares one cursor, pos, passed by ref. Each
 * helper advances pos past what it consumed, and on bad input throws the FormatException built by
 * Unexpected, naming where reading stopped. ReadValue picks a branch from the first non-space
 * character and recurses for members and items. ToString serializes through the subclasses' Save,
 * and EscapeString is the escaping helper those subclasses use for string output.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace System.Json {
    /// <summary>
    /// Base of the JSON nodes. The dictionary members throw InvalidOperationException unless the
    /// value is an object. A JSON null is not a node: it is a null JsonValue reference.
    /// </summary>
    public abstract class JsonValue {
        public virtual int Count {
            get { throw new InvalidOperationException (); }
        }

        public abstract JsonType JsonType { get; }

        public virtual JsonValue this [string key] {
            get { throw new InvalidOperationException (); }
            set { throw new InvalidOperationException (); }
        }

        public virtual bool ContainsKey (string key)
        {
            throw new InvalidOperationException ();
        }

        public abstract void Save (Stream stream);

        /// <summary>
        /// Gives the JSON text that Save writes.
        /// </summary>
        public override string ToString ()
        {
            // Both Save methods shown write UTF-8 bytes, so decoding the buffer as UTF-8 gives the
            // text back.
            using (var stream = new MemoryStream ()) {
                Save (stream);
                return Encoding.UTF8.GetString (stream.ToArray ());
            }
        }

        /// <summary>
        /// Escapes quote, backslash and control characters for use inside a JSON string.
        /// </summary>
        protected static string EscapeString (string src)
        {
            var sb = new StringBuilder ();
            foreach (var c in src) {
                if (c == '"' || c == '\\')
                    sb.Append ('\\').Append (c);
                else if (c < ' ')
                    sb.AppendFormat (CultureInfo.InvariantCulture, "\\u{0:x4}", (int) c);
                else
                    sb.Append (c);
            }
            return sb.ToString ();
        }

        /// <summary>
        /// Gives null for null, and a JsonPrimitive for a string, a bool or an int.
        /// </summary>
        public static JsonValue ToJsonValue (object value)
        {
            // A null reference is how a JSON null is represented, so null maps straight to null.
            if (value == null)
                return null;
            // Only these three CLR types are accepted: a long or a double, though Parse produces
            // them, throws here.
            if (value is string || value is bool || value is int)
                return new JsonPrimitive (value);
            throw new ArgumentException ("Not a JSON value: " + value.GetType ().Name, "value");
        }

        /// <summary>
        /// Objects give JsonObject, arrays JsonArray, strings, numbers, true and false JsonPrimitive
        /// and null a null reference. A whole number that fits an int is an int, a larger one a
        /// long, any other a double. Text that is not JSON throws FormatException.
        /// </summary>
        public static JsonValue Parse (string jsonString)
        {
            if (jsonString == null)
                throw new ArgumentNullException ("jsonString");

            // pos is the shared cursor; every reader below moves it forward past what it consumed.
            var pos = 0;
            var value = ReadValue (jsonString, ref pos);
            // After the one top-level value only whitespace may remain: for "1 2", ReadValue stops
            // at 1, whitespace moves pos to 2, and 2 != 3 throws at position 2.
            SkipWhiteSpace (jsonString, ref pos);
            if (pos != jsonString.Length)
                throw Unexpected (pos);
            return value;
        }

        static JsonValue ReadValue (string s, ref int pos)
        {
            SkipWhiteSpace (s, ref pos);
            // Empty or all-whitespace input ends up here, so "" fails at position 0.
            if (pos == s.Length)
                throw Unexpected (pos);

            switch (s [pos]) {
            case '{':
                var obj = new JsonObject ();
                pos++;
                // Consume skips whitespace before the brace, so "{}" and "{ }" both return an
                // empty object without reading a key.
                if (!Consume (s, ref pos, '}')) {
                    do {
                        SkipWhiteSpace (s, ref pos);
                        // A key must be a quoted string, so a trailing comma as in {"a":1,} fails
                        // here at the position of the closing brace.
                        var key = ReadString (s, ref pos);
                        if (!Consume (s, ref pos, ':'))
                            throw Unexpected (pos);
                        // ReadValue skips its own leading whitespace; the literal null stores a
                        // null reference under the key.
                        obj [key] = ReadValue (s, ref pos);
                    } while (Consume (s, ref pos, ','));
                    if (!Consume (s, ref pos, '}'))
                        throw Unexpected (pos);
                }
                return obj;
            case '[':
                var items = new List<JsonValue> ();
                pos++;
                // Same shape as the object branch; for [1,] the item after the comma reaches
                // ReadNumber with no digits and fails at the bracket.
                if (!Consume (s, ref pos, ']')) {
                    do {
                        items.Add (ReadValue (s, ref pos));
                    } while (Consume (s, ref pos, ','));
                    if (!Consume (s, ref pos, ']'))
                        throw Unexpected (pos);
                }
                return new JsonArray (items);
            case '"':
                return new JsonPrimitive (ReadString (s, ref pos));
            }

            // Words match ordinal and case-sensitive, so True falls through to ReadNumber and
            // fails; a prefix such as truex reads true and leaves x for the caller to reject.
            if (ReadWord (s, ref pos, "true"))
                return new JsonPrimitive (true);
            if (ReadWord (s, ref pos, "false"))
                return new JsonPrimitive (false);
            if (ReadWord (s, ref pos, "null"))
                return null;
            return ReadNumber (s, ref pos);
        }

        static JsonPrimitive ReadNumber (string s, ref int pos)
        {
            var start = pos;
            // Takes the longest run of sign, digit, dot and exponent characters without checking
            // their order; the TryParse calls decide whether it is a number.
            while (pos < s.Length && "+-.0123456789eE".IndexOf (s [pos]) >= 0)
                pos++;
            var text = s.Substring (start, pos - start);

            int i;
            long l;
            double d;
            // AllowLeadingSign admits no dot or exponent, so 12 is an int, 3000000000 (above
            // 2147483647) a long, and 1.5 or 1e3 fall through to double (1000).
            if (int.TryParse (text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out i))
                return new JsonPrimitive (i);
            if (long.TryParse (text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l))
                return new JsonPrimitive (l);
            if (double.TryParse (text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return new JsonPrimitive (d);
            // Nothing parsed, as for "-" or an empty run, reports where the number began.
            throw Unexpected (start);
        }

        static string ReadString (string s, ref int pos)
        {
            if (pos == s.Length || s [pos] != '"')
                throw Unexpected (pos);
            pos++;

            var sb = new StringBuilder ();
            while (true) {
                if (pos == s.Length)
                    throw Unexpected (pos);
                // Ordinary characters, control characters included, are copied as they stand.
                var c = s [pos++];
                if (c == '"')
                    return sb.ToString ();
                if (c != '\\') {
                    sb.Append (c);
                    continue;
                }

                if (pos == s.Length)
                    throw Unexpected (pos);
                c = s [pos++];
                switch (c) {
                case 'b': sb.Append ('\b'); break;
                case 'f': sb.Append ('\f'); break;
                case 'n': sb.Append ('\n'); break;
                case 'r': sb.Append ('\r'); break;
                case 't': sb.Append ('\t'); break;
                case 'u':
                    int code;
                    if (pos + 4 > s.Length || !int.TryParse (s.Substring (pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                        throw Unexpected (pos);
                    sb.Append ((char) code);
                    pos += 4;
                    break;
                case '"':
                case '\\':
                case '/':
                    sb.Append (c);
                    break;
                default:
                    // pos already moved past the letter, so pos - 1 points at the unknown escape
                    // letter.
                    throw Unexpected (pos - 1);
                }
            }
        }

        static bool ReadWord (string s, ref int pos, string word)
        {
            // At most word.Length characters are compared, so a shorter remainder such as "tru" at
            // the end of s does not match.
            if (string.CompareOrdinal (s, pos, word, 0, word.Length) != 0)
                return false;
            pos += word.Length;
            return true;
        }

        static bool Consume (string s, ref int pos, char c)
        {
            // Skipping whitespace here means callers never skip it before punctuation.
            SkipWhiteSpace (s, ref pos);
            if (pos == s.Length || s [pos] != c)
                return false;
            pos++;
            return true;
        }

        static void SkipWhiteSpace (string s, ref int pos)
        {
            // char.IsWhiteSpace accepts more than the four JSON whitespace characters, for
            // instance a no-break space.
            while (pos < s.Length && char.IsWhiteSpace (s [pos]))
                pos++;
        }

        static FormatException Unexpected (int pos)
        {
            // The position is a zero-based index into the parsed string.
            return new FormatException ("Invalid JSON at position " + pos.ToString (CultureInfo.InvariantCulture));
        }
    }
}
