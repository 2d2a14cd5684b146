/*
 * Tests the reflection-based JSON serializer and the certificate override. SerializeToJSON writes
 * public fields in declaration order, indents nested objects and ArrayList items with tabs, and
 * puts each field on its own line. Its output is compared exactly and also parsed back with
 * System.Json under a comma-decimal culture. TrustAllCertificatesManager is checked only for the
 * life of its using block.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Json;
using System.Net;
using System.Net.Security;
using System.Threading;
using selleNex.Utilities;
using Xunit;

namespace BackEnd.Tests
{
    public class UtilitiesTests
    {
        public class Item
        {
            public string Name;
            public int Qty;
        }

        public class Order
        {
            public string Code;
            public int Count;
            public int? Missing;
            public decimal Price;
            public DateTime When;
            public Item Main;
            public ArrayList Items;
        }

        [Fact]
        public void SerializeToJSONWritesNestedObjectsAndLists()
        {
            var when = new DateTime(2024, 1, 2, 3, 4, 5);
            var order = new Order
            {
                Code = "A1", Count = 2, Price = 12.5m, When = when, Main = new Item { Name = "x", Qty = 1 },
                Items = new ArrayList { new Item { Name = "y", Qty = 2 }, new Item { Name = "z", Qty = 3 } }
            };

            // Dates are quoted in their current-culture ToString form, a null nullable is written
            // as null, and the nested object opens after a tab. The newlines are swapped for
            // Environment.NewLine because the serializer writes the platform line ending.
            var expected = ("{\n\"Code\": \"A1\",\n\"Count\": 2,\n\"Missing\": null,\n\"Price\": 12.5,\n\"When\": \"" + when + "\",\n"
                + "\"Main\": \t{\n\t\"Name\": \"x\",\n\t\"Qty\": 1\n\t},\n"
                + "\"Items\": \n[\n\t{\n\t\"Name\": \"y\",\n\t\"Qty\": 2\n\t},\n\t{\n\t\"Name\": \"z\",\n\t\"Qty\": 3\n\t}\n]\n}").Replace("\n", Environment.NewLine);
            Assert.Equal(expected, Serializer.SerializeToJSON(order));
        }

        public enum Kind { Parcel, Pallet }

        public class Note
        {
            public string Text;
            public bool? Ok;
            public decimal? Weight;
            public DateTime? Sent;
            public Kind? Type;
            public Item Main;
            public ArrayList Items;
        }

        [Fact]
        public void SerializeToJSONGivesJsonThatParsesBack()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE, ToString would write 2.5 as 2,5, so parsing back only succeeds if
            // decimals are written with the invariant dot.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var sent = new DateTime(2024, 1, 2, 3, 4, 5);
                var note = new Note { Text = "say \"hi\"\\\n", Ok = true, Weight = 2.5m, Sent = sent, Type = Kind.Pallet, Items = new ArrayList() };

                var json = JsonValue.Parse(Serializer.SerializeToJSON(note));

                Assert.Equal(note.Text, ((JsonPrimitive)json["Text"]).Value);
                Assert.Equal(true, ((JsonPrimitive)json["Ok"]).Value);
                Assert.Equal(2.5, ((JsonPrimitive)json["Weight"]).Value);
                // The date is not in an ISO form; it round-trips only as the culture-specific
                // string.
                Assert.Equal(sent.ToString(), ((JsonPrimitive)json["Sent"]).Value);
                Assert.Equal("Pallet", ((JsonPrimitive)json["Type"]).Value);
                Assert.Null(json["Main"]);
                Assert.Empty((JsonArray)json["Items"]);
            }
            finally
            {
                // The culture belongs to the test thread, so it is restored even when an assertion
                // fails, to keep later tests unaffected.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TrustAllCertificatesManagerAcceptsEveryCertificateWhileItLives()
        {
            using (new TrustAllCertificatesManager())
            {
                Assert.True(ServicePointManager.ServerCertificateValidationCallback(null, null, null, SslPolicyErrors.RemoteCertificateChainErrors));
            }

            // Disposing the manager must clear the global callback, or later HTTPS calls in the
            // process would keep skipping validation.
            Assert.Null(ServicePointManager.ServerCertificateValidationCallback);
        }
    }
}
