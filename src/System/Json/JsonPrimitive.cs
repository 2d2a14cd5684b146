using System.Globalization;
using System.IO;
using System.Text;

namespace System.Json {
    /// <summary>
    /// A string, a boolean or a number. Value holds it as the CLR type it was made from.
    /// </summary>
    public class JsonPrimitive : JsonValue {
        object value;

        internal JsonPrimitive (object value)
        {
            this.value = value;
        }

        public object Value {
            get { return value; }
        }

        public override JsonType JsonType {
            get {
                if (value is string)
                    return JsonType.String;
                if (value is bool)
                    return JsonType.Boolean;
                return JsonType.Number;
            }
        }

        /// <summary>
        /// Strings are written quoted and escaped, booleans as true or false, numbers in the
        /// invariant culture.
        /// </summary>
        public override void Save (Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException ("stream");

            string text;
            switch (JsonType) {
            case JsonType.String:
                text = "\"" + EscapeString ((string) value) + "\"";
                break;
            case JsonType.Boolean:
                text = (bool) value ? "true" : "false";
                break;
            default:
                text = ((IFormattable) value).ToString (null, CultureInfo.InvariantCulture);
                break;
            }
            var buff = Encoding.UTF8.GetBytes (text);
            stream.Write (buff, 0, buff.Length);
        }
    }
}
