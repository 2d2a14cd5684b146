using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml;
using Stubs;
using Xunit;

namespace BackEnd.Tests
{
    public sealed class CarrierServiceFixture : IDisposable
    {
        public readonly string Url = "http://127.0.0.1:" + CarrierTests.FreePort() + "/";
        readonly CarrierService service;

        public CarrierServiceFixture()
        {
            service = new CarrierService(Url);
        }

        public void Dispose()
        {
            service.Dispose();
        }
    }

    public class CarrierTests : IClassFixture<CarrierServiceFixture>
    {
        readonly string url;

        public CarrierTests(CarrierServiceFixture fixture)
        {
            url = fixture.Url;
        }

        public static int FreePort()
        {
            // Port 0 makes the OS choose an unused port; the listener is stopped at once so
            // CarrierService can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // Calls the function as SQL Server does and reads its rows through the FillRow method.
        static List<Dictionary<string, string>> Rows(string function, params object[] values)
        {
            return SqlHost.Program.Rows(SqlHost.Program.FindFunction(function), values);
        }

        public static SqlXml Xml(string text)
        {
            // Wraps the text in an XmlReader so tests can pass an XML argument as SQL Server
            // would.
            return new SqlXml(XmlReader.Create(new StringReader(text)));
        }

        [Fact]
        public void CreateShipmentWithoutBaseUrlGivesOneErrorRow()
        {
            // With an empty base URL the call fails before any request, and Warnings holds the
            // short type name; errors from the service carry the full name, as the later tests
            // show.
            var rows = Rows("CreateShipment", "", "DPD", 1, 2, 3, true, null);

            Assert.Single(rows);
            Assert.Equal("ERROR", rows[0]["HighestSeverity"]);
            Assert.Equal("ArgumentNullException", rows[0]["Warnings"]);
            // A null column reads as the text NULL in these rows.
            Assert.Equal("NULL", rows[0]["LabelDataXml"]);
        }

        [Fact]
        public void CreateShipmentReturnsTheLabelAndWritesTheDebugFile()
        {
            // A fresh folder ensures the debug file is the only file in it.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);

            var rows = Rows("CreateShipment", url, "DPD", 1, 2, 4711, true, Path.Combine(folder, "debug.txt"));

            var row = Assert.Single(rows);
            Assert.Equal("SUCCESS", row["HighestSeverity"]);
            Assert.Equal("DPD", row["CarrierCode"]);
            Assert.Contains("4711", row["TrackingNumber"]);
            Assert.Contains(row["TrackingNumber"], row["ZPLText"]);
            // The label XML is parsed to check that the shipment ID passed in reappears in it.
            Assert.Equal("4711", new XmlDocument { InnerXml = row["LabelDataXml"] }.SelectSingleNode("//ShipmentID").InnerText);
            Assert.Equal(url + "Carrier/CreateShipment", row["WebServiceUrl"]);

            var debugFile = Assert.Single(Directory.GetFiles(folder));
            Assert.Matches(@"debug\d+\.txt$", debugFile);
            Assert.Contains(Uri.EscapeDataString(debugFile), row["RequestString"]);
            Assert.Contains("SelleNexNewQuery: carrierName=DPD&clientID=1&orgUnitID=2&shipmentID=4711", File.ReadAllText(debugFile));
        }

        [Fact]
        public void DeleteShipmentForgetsTheShipment()
        {
            // Creates shipment 815 so the first delete finds it; the second delete then finds it
            // removed.
            Rows("CreateShipment", url, "DPD", 1, 2, 815, false, null);

            Assert.Equal("SUCCESS", Assert.Single(Rows("DeleteShipment", url, "DPD", 1, 2, 815, false, null))["HighestSeverity"]);
            var error = Assert.Single(Rows("DeleteShipment", url, "DPD", 1, 2, 815, false, null));

            Assert.Equal("ERROR", error["HighestSeverity"]);
            // Notifications carries the service's exception message and Warnings its full
            // exception type name.
            Assert.Equal("Shipment 815 is unknown", error["Notifications"]);
            Assert.Equal("System.Collections.Generic.KeyNotFoundException", error["Warnings"]);
        }

        [Fact]
        public void CreatePickupAndCancelPickup()
        {
            Rows("CreateShipment", url, "UPS", 1, 2, 900, false, null);

            // The five text arguments fill the Pickup children in order; the asserted
            // PackageLocation and CutoffTime are the first and last.
            var pickup = Assert.Single(Rows("CreatePickup", url, "UPS", 1, 2, 900, "Rampe 3", "B2", null, "17:00", "15:30", false, null));
            // The shipment ID comes back as the string 900, since every column here is text.
            Assert.Equal("900", pickup["ShipmentID"]);
            Assert.Equal("SUCCESS", pickup["HighestSeverity"]);
            var pickupData = new XmlDocument { InnerXml = pickup["PickupDataXml"] };
            Assert.Equal("Rampe 3", pickupData.SelectSingleNode("//PackageLocation").InnerText);
            Assert.Equal("15:30", pickupData.SelectSingleNode("//CutoffTime").InnerText);

            var cancel = Assert.Single(Rows("CancelPickup", url, "UPS", 1, 2, 900, pickup["ConfirmationNumber"], false, null));
            Assert.Equal("SUCCESS", cancel["HighestSeverity"]);
            Assert.Equal(pickup["ConfirmationNumber"], cancel["ConfirmationNumber"]);

            // Cancelling the same confirmation number again fails because the first cancel removed
            // it.
            var error = Assert.Single(Rows("CancelPickup", url, "UPS", 1, 2, 900, pickup["ConfirmationNumber"], false, null));
            Assert.Equal("ERROR", error["HighestSeverity"]);
            Assert.Equal("Pickup " + pickup["ConfirmationNumber"] + " is unknown", error["Notifications"]);
            Assert.Equal("System.Collections.Generic.KeyNotFoundException", error["Warnings"]);
        }

        [Fact]
        public void CheckShipmentRoutingPostsTheShipmentData()
        {
            // The root's child elements fill Info1 and Info2 in document order; with only two
            // children Info3 stays unset and reads NULL.
            var row = Assert.Single(Rows("CheckShipmentRouting", url, "GLS", 1, 2, 3, Xml("<Shipment><Country>DE</Country><Zip>10115</Zip></Shipment>"), true));

            Assert.Equal("OK", row["ResponseStatus"]);
            Assert.Equal("DE", row["Info1"]);
            Assert.Equal("10115", row["Info2"]);
            Assert.Equal("NULL", row["Info3"]);

            // SqlXml.Null leaves shipmentData empty, which the service rejects, giving an ERROR
            // row with the full exception type.
            var error = Assert.Single(Rows("CheckShipmentRouting", url, "GLS", 1, 2, 3, SqlXml.Null, true));
            Assert.Equal("ERROR", error["ResponseStatus"]);
            Assert.Equal("shipmentData is missing", error["ResponseMessage"]);
            Assert.Equal("System.ArgumentException", error["ErrorType"]);
        }

        [Fact]
        public void GetBranchDataByCountryFillsEveryColumn()
        {
            var rows = Rows("GetBranchDataByCountry", url, "DPD", 1, 2, "DE", false, null);

            Assert.Equal(2, rows.Count);
            Assert.Equal("Berlin", rows[0]["City"]);
            Assert.Equal("4000000010115", rows[0]["PAC"]);
            Assert.Equal(13.3888, double.Parse(rows[0]["Longitude"]));
            Assert.Equal(52.517, double.Parse(rows[0]["Latitude"]));
            Assert.Contains("DE-10115-01", rows[0]["BranchDataXml"]);

            // Unlike the other failures this one escapes as an exception, wrapped in
            // TargetInvocationException by the call through reflection, with the type and message
            // joined in one string.
            var error = Assert.Throws<TargetInvocationException>(() => Rows("GetBranchDataByCountry", url, "", 1, 2, "DE", false, null));
            Assert.Equal("System.ArgumentException: carrierName is empty", error.InnerException.Message);
        }
    }
}
