/*
 * Builds indented JSON text by hand from an object's public fields through reflection. It recurses
 * into fields of class type and into ArrayLists. Strings, nullable values and primitives are
 * written through JsonValue.ToJsonValue, while decimals and dates are formatted directly. A field
 * gets a trailing comma unless fieldCounter shows it is the last one. A field whose type matches
 * no branch throws.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Json;
using System.Reflection;

namespace selleNex.Utilities
{
    public class Serializer
    {

        public static string SerializeToJSON(object obj)
        {
            // Depth 0 leaves a top-level object's braces without indentation.
            return SerializeToJSON(obj, 0);
        }

        /// <summary>
        /// Cuts the trailing comma and newline after the last item. An empty list gives an empty
        /// string.
        /// </summary>
        public static string SerializeToJSON(ArrayList obj, int tab)
        {

            string ans = "";
            foreach (object o in obj)
            {
                // Each element is written one level deeper and followed by a comma and a newline.
                // The last comma is cut off below.
                ans += SerializeToJSON(o, tab + 1) + ',' + Environment.NewLine;
            }

            // The final comma and newline are removed and the newline is put back. With a NewLine
            // of "\r\n", "A,\r\nB,\r\n" becomes "A,\r\nB\r\n".
            return ans.Length == 0 ? ans : ans.Substring(0, ans.Length - 1 - Environment.NewLine.Length) + Environment.NewLine;

        }

        public static string SerializeToJSON(object obj, int tab)
        {
            // A null object, whether at top level or inside an ArrayList, gives an empty string,
            // not null.
            if (obj == null) return "";

            string ans = "";
            string tabs = "";

            if (obj is ArrayList)
            {
                // The depth steps back one because the ArrayList overload adds one for each
                // element, which keeps the elements at the caller's depth.
                tab = tab - 1;
                tabs = calcTabs(tab);
                ans += Environment.NewLine + "[" + Environment.NewLine;
                ans += SerializeToJSON((ArrayList)obj, tab);
                ans += tabs + "]" + Environment.NewLine;
                return ans;

            }

            tabs = calcTabs(tab);

            ans += tabs + "{" + Environment.NewLine;

            Type tp = obj.GetType();

            int fieldCounter = 0;
            // Compared with fieldCounter to leave the comma off the last field.
            int fields = tp.GetFields().Length;

            foreach (FieldInfo fi in tp.GetFields())
            {
                fieldCounter++;
                if (fi.FieldType.Name == "String")
                {
                    ans += tabs + "\"" + fi.Name + "\"";
                    // Quotes, backslashes and control characters are escaped, and null gives "".
                    ans += ": " + JsonValue.ToJsonValue((string)tp.GetField(fi.Name).GetValue(obj) ?? "");

                    if (fieldCounter < fields) ans += ",";

                    ans += Environment.NewLine;
                }
                else if (fi.FieldType.Name == "Int32" || fi.FieldType.Name == "Nullable`1")
                {// Nullable`1 holds an enum, a bool, a date or a number
                    // Null is written bare, numbers without quotes in the invariant culture, bools
                    // as true or false, and other values as quoted strings.
                    ans += tabs + "\"" + fi.Name + "\"";
                    var value = tp.GetField(fi.Name).GetValue(obj);
                    // Enums are forced to TypeCode.String so they are written by name in quotes
                    // and not as their underlying number.
                    var code = value is Enum ? TypeCode.String : Convert.GetTypeCode(value);

                    if (value == null) ans += ": null";
                    else if (value is bool) ans += ": " + JsonValue.ToJsonValue(value);
                    else if (code >= TypeCode.SByte && code <= TypeCode.Decimal)
                        ans += ": " + Convert.ToString(value, CultureInfo.InvariantCulture);
                    else ans += ": " + JsonValue.ToJsonValue(value.ToString());

                    if (fieldCounter < fields) ans += ",";

                    ans += Environment.NewLine;
                }
                else if (fi.FieldType.Name == "Decimal")
                { //decimals do not require qoutes
                    ans += tabs + "\"" + fi.Name + "\"";
                    // Commas become dots so that a culture with a decimal comma still yields a
                    // JSON number: 12,5 becomes 12.5.
                    ans += ": " + tp.GetField(fi.Name).GetValue(obj).ToString().Replace(',', '.');

                    if (fieldCounter < fields) ans += ",";

                    ans += Environment.NewLine;
                }
                else if (fi.FieldType.Name == "DateTime")
                {
                    ans += tabs + "\"" + fi.Name + "\"";
                    // The date is written as DateTime's default current-culture text, in quotes.
                    ans += ": \"" + tp.GetField(fi.Name).GetValue(obj) + "\"";

                    if (fieldCounter < fields) ans += ",";

                    ans += Environment.NewLine;
                }
                else if (fi.FieldType.IsClass && fi.FieldType.Name != "DateTime")
                {
                    // Nested objects are written without leading indentation, and null as null.
                    ans += "\"" + fi.Name + "\"";
                    ans += ": ";
                    var nested = tp.GetField(fi.Name).GetValue(obj);
                    // The nested value recurses one level deeper. An ArrayList steps that level
                    // back itself.
                    ans += nested != null ? SerializeToJSON(nested, tab + 1) : "null";

                    // Unlike the other branches, no newline follows when this is the last field,
                    // so the closing brace comes straight after the nested one.
                    if (fieldCounter < fields) ans += "," + Environment.NewLine;
                }
                else if (fi.FieldType.IsPrimitive)
                {
                    ans += tabs + "\"" + fi.Name + "\"";
                    // Non-nullable primitives are quoted through their ToString: a bool field
                    // gives "True" in quotes.
                    ans += ": " + JsonValue.ToJsonValue(tp.GetField(fi.Name).GetValue(obj).ToString());

                    if (fieldCounter < fields) ans += ",";

                    ans += Environment.NewLine;
                }
                else
                {
                    // Any other type, such as Guid or a non-nullable enum, aborts serialization
                    // with this exception.
                    throw new Exception("Wrong object format");
                }

            }

            ans += tabs + "}";

            return ans;
        }

        private static string calcTabs(int tab)
        {
            string ans = "";
            // One tab per depth level. Zero or a negative depth gives no tabs.
            for (int i = 0; i < tab; i++) ans += "\t";

            return ans;
        }


    }
}
