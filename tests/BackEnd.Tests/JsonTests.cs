/*
 * Tests the System.Json parser and writer. It parses nested objects and arrays, escaped strings,
 * numbers whose type depends on their size, booleans and null. It writes an object built from
 * pairs and parses the written text back, and it checks that malformed input throws
 * FormatException.
 */
using System;
using System.Collections.Generic;
using System.Json;
using System.Linq;
using Xunit;

namespace BackEnd.Tests
{
    public class JsonTests
    {
        [Fact]
        public void ParseReadsAnArrayOfObjects()
        {
            var array = (JsonArray)JsonValue.Parse(" [ {\"Name\": \"M\\u00fcller \\\"A\\\"\\n\\\\\", \"ID\": 42, \"PAC\": 4000000010115, \"Lat\": 52.517, \"Ok\": true, \"None\": null, \"Inner\": {\"List\": [1, \"x\"]}}, {} ] ");
            var items = array.ToList();

            Assert.Equal(2, items.Count);
            var first = items[0];
            Assert.Equal("M\u00fcller \"A\"\n\\", ((JsonPrimitive)first["Name"]).Value);
            // Numbers keep the narrowest fitting type: 42 compares as int, the thirteen-digit PAC
            // as long and 52.517 as double.
            Assert.Equal(42, ((JsonPrimitive)first["ID"]).Value);
            Assert.Equal(4000000010115L, ((JsonPrimitive)first["PAC"]).Value);
            Assert.Equal(52.517, ((JsonPrimitive)first["Lat"]).Value);
            Assert.Equal(true, ((JsonPrimitive)first["Ok"]).Value);
            Assert.True(first.ContainsKey("None"));
            Assert.Null(first["None"]);
            Assert.Equal(JsonType.Array, first["Inner"]["List"].JsonType);
            Assert.Equal(0, items[1].Count);
            // A primitive has no members, so indexing it by name throws instead of returning null.
            Assert.Throws<InvalidOperationException>(() => first["ID"]["x"]);
        }

        [Fact]
        public void ObjectFromPairsWritesSortedKeysAndNull()
        {
            var obj = new JsonObject(
                new KeyValuePair<string, JsonValue>("b", JsonValue.ToJsonValue("say \"hi\"\t\\")),
                new KeyValuePair<string, JsonValue>("a", JsonValue.ToJsonValue(7)),
                new KeyValuePair<string, JsonValue>("d", JsonValue.ToJsonValue(false)),
                new KeyValuePair<string, JsonValue>("c", JsonValue.ToJsonValue(null)));

            var text = obj.ToString();

            Assert.Equal("{\"a\": 7, \"b\": \"say \\\"hi\\\"\\u0009\\\\\", \"c\": null, \"d\": false}", text);
            Assert.Equal("say \"hi\"\t\\", ((JsonPrimitive)JsonValue.Parse(text)["b"]).Value);
        }

        [Theory]
        [InlineData("{\"a\": }")]
        [InlineData("[1, 2")]
        [InlineData("{\"a\" 1}")]
        [InlineData("\"open")]
        [InlineData("tru")]
        [InlineData("[1] x")]
        [InlineData("")]
        public void ParseOfBrokenTextThrows(string text)
        {
            // Trailing text after a complete value, a truncated literal and empty input are all
            // rejected with FormatException.
            Assert.Throws<FormatException>(() => JsonValue.Parse(text));
        }
    }
}
