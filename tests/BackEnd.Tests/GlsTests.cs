/*
 * Runs the shipment communicator against a local GlsUnibox stub on a free loopback port. Proceed
 * sends one record per Parcel element and gathers the replies into a ColloList document, and it
 * writes the input, the sent data and the received data to the log file. ProceedExport is checked
 * both with the stub running and after it has been disposed.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using selleNex.GLS;
using Stubs;
using Xunit;

namespace BackEnd.Tests
{
    public class GlsTests
    {
        const string Shipment = "<Shipment><Parcel><T8700>DE 100</T8700><T8917>12:30</T8917></Parcel><Parcel><T8700>AT 200</T8700></Parcel></Shipment>";

        [Theory]
        [InlineData(false, ";NOSAVE")]
        [InlineData(true, "")]
        public void ProceedSendsEveryRecordAndReadsTheReply(bool export, string save)
        {
            var port = CarrierTests.FreePort();
            var log = Path.GetTempFileName();
            XmlDocument reply;
            using (new GlsUnibox(IPAddress.Loopback, port))
            {
                reply = new XmlDocument { InnerXml = Communicator.Proceed(CarrierTests.Xml(Shipment), export, "127.0.0.1", port, log).Value };
            }

            var collos = reply.SelectNodes("/ColloList/Collo");
            Assert.Equal(2, collos.Count);
            Assert.Equal("DE 100", collos[0]["T8700"].InnerText);
            Assert.Equal("12:30", collos[0]["T8917"].InnerText);
            Assert.Equal("AT 200", collos[1]["T8700"].InnerText);
            Assert.Equal(save, collos[1]["Save"].InnerText);
            // Each parcel is sent as its own request, so the stub's T8913 values must differ
            // between the two replies.
            Assert.NotEqual(collos[0]["T8913"].InnerText, collos[1]["T8913"].InnerText);
            Assert.Equal("E000", collos[1]["RESULT"].InnerText);

            var logText = File.ReadAllText(log);
            Assert.Contains("Xml: " + Shipment, logText);
            // Only the fields present on the parcel plus Save are written, joined by bars and
            // framed by the start and end markers.
            Assert.Contains("Data: \\\\\\\\\\GLS\\\\\\\\\\T8700:DE 100|T8917:12:30|Save:" + save + "|/////GLS/////", logText);
            Assert.Contains("Data received: \\\\\\\\\\GLS\\\\\\\\\\T8700:DE 100|", logText);
        }

        [Fact]
        public void ProceedExportIsTrueOnlyForAnAcceptedRequest()
        {
            var port = CarrierTests.FreePort();
            using (new GlsUnibox(IPAddress.Loopback, port))
            {
                Assert.True(Communicator.ProceedExport("\\\\\\\\\\GLS\\\\\\\\\\T8700:DE|/////GLS/////", "127.0.0.1", port, null));
                Assert.False(Communicator.ProceedExport("T8700:DE|", "127.0.0.1", port, null));
            }

            // Once the stub is disposed nothing listens on the port, so the export fails and
            // Proceed returns an empty list instead of throwing; a null log path is accepted.
            Assert.False(Communicator.ProceedExport("\\\\\\\\\\GLS\\\\\\\\\\T8700:DE|/////GLS/////", "127.0.0.1", port, null));
            Assert.Equal("<ColloList />", Communicator.Proceed(CarrierTests.Xml(Shipment), false, "127.0.0.1", port, null).Value);
        }
    }
}
