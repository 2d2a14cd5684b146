// Stand-in for the carrier web service that CommonCarrierCommunicator calls: the routes under
// Carrier/ on an HttpListener, with shipments and pickups kept in memory. Every reply is computed
// from the request; an error answers HTTP 500 with an error body (Message, ExceptionMessage,
// ExceptionType).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace Stubs
{
    public class CarrierService : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly JavaScriptSerializer json = new JavaScriptSerializer();
        readonly string basePath;
        readonly List<Dictionary<string, object>> branches;
        readonly Dictionary<int, string> shipments = new Dictionary<int, string>();
        readonly Dictionary<string, int> pickups = new Dictionary<string, int>();
        int lastColloID;
        int lastPickup;

        public CarrierService(string prefix)
        {
            basePath = new Uri(prefix).AbsolutePath;
            branches = json.Deserialize<List<Dictionary<string, object>>>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "branches.json")));
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                object reply;
                var status = 200;
                try
                {
                    reply = Answer(context.Request);
                }
                catch (Exception e)
                {
                    status = 500;
                    reply = new { Message = "An error has occurred.", ExceptionMessage = e.Message, ExceptionType = e.GetType().FullName };
                }

                var bytes = Encoding.UTF8.GetBytes(json.Serialize(reply));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        object Answer(HttpListenerRequest request)
        {
            var route = request.Url.AbsolutePath.Substring(basePath.Length);
            var url = request.Url.GetLeftPart(UriPartial.Path);
            var query = request.Url.Query.TrimStart('?');
            var q = request.QueryString;

            if (request.HttpMethod == "POST" && route == "Carrier/CheckShipmentRouting")
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                var fields = (Dictionary<string, object>)json.DeserializeObject(body);
                CarrierName(fields.ContainsKey("carrierName") ? fields["carrierName"] as string : null);
                var shipmentData = fields.ContainsKey("shipmentData") ? fields["shipmentData"] as string : null;
                if (string.IsNullOrEmpty(shipmentData))
                {
                    throw new ArgumentException("shipmentData is missing");
                }

                var reply = new Dictionary<string, object> { { "ResponseStatus", "OK" }, { "ResponseMessage", "Routing checked for " + fields["carrierName"] } };
                var info = 0;
                foreach (var element in XDocument.Parse(shipmentData).Root.Elements().Take(15))
                {
                    reply["Info" + (++info).ToString(CultureInfo.InvariantCulture)] = element.Value;
                }
                return reply;
            }

            if (request.HttpMethod != "GET")
            {
                throw new InvalidOperationException("Unknown route " + request.HttpMethod + " " + route);
            }

            var carrierName = CarrierName(q["carrierName"]);
            lock (shipments)
            {
                switch (route)
                {
                    case "Carrier/CreateShipment":
                        {
                            var shipmentID = ShipmentID(q);
                            shipments[shipmentID] = carrierName;
                            var trackingNumber = "TRK" + shipmentID.ToString("D9", CultureInfo.InvariantCulture);
                            return new[] { new {
                                ColloID = ++lastColloID,
                                CarrierCode = carrierName,
                                TrackingNumber = trackingNumber,
                                ShipmentCode = carrierName.ToUpperInvariant() + "-" + shipmentID.ToString(CultureInfo.InvariantCulture),
                                ZPLText = "^XA^FO50,50^BCN,100,Y^FD" + trackingNumber + "^FS^XZ",
                                LabelDataXml = new XElement("Label", new XElement("ShipmentID", shipmentID), new XElement("TrackingNumber", trackingNumber)).ToString(SaveOptions.DisableFormatting),
                                HighestSeverity = "SUCCESS",
                                WebServiceUrl = url,
                                RequestString = query } };
                        }
                    case "Carrier/DeleteShipment":
                        {
                            var shipmentID = KnownShipmentID(q);
                            shipments.Remove(shipmentID);
                            return new[] { new {
                                CarrierCode = carrierName,
                                ShipmentCode = carrierName.ToUpperInvariant() + "-" + shipmentID.ToString(CultureInfo.InvariantCulture),
                                HighestSeverity = "SUCCESS",
                                WebServiceUrl = url,
                                RequestString = query } };
                        }
                    case "Carrier/CreatePickup":
                        {
                            var shipmentID = KnownShipmentID(q);
                            var confirmationNumber = "PU" + (++lastPickup).ToString("D6", CultureInfo.InvariantCulture);
                            pickups[confirmationNumber] = shipmentID;
                            var pickupData = new XElement("Pickup",
                                new[] { "packageLocation", "buildingPartCode", "buildingPartDescription", "companyCloseTime", "cutoffTime" }
                                    .Select(name => new XElement(char.ToUpperInvariant(name[0]) + name.Substring(1), q[name])));
                            return new[] { new {
                                ShipmentID = shipmentID,
                                ConfirmationNumber = confirmationNumber,
                                PickupDataXml = pickupData.ToString(SaveOptions.DisableFormatting),
                                HighestSeverity = "SUCCESS",
                                WebServiceUrl = url,
                                RequestString = query } };
                        }
                    case "Carrier/CancelPickup":
                        {
                            var confirmationNumber = q["confirmationNumber"] ?? "";
                            if (!pickups.ContainsKey(confirmationNumber))
                            {
                                throw new KeyNotFoundException("Pickup " + confirmationNumber + " is unknown");
                            }
                            var shipmentID = pickups[confirmationNumber];
                            pickups.Remove(confirmationNumber);
                            return new[] { new {
                                ShipmentID = shipmentID,
                                ConfirmationNumber = confirmationNumber,
                                HighestSeverity = "SUCCESS",
                                WebServiceUrl = url,
                                RequestString = query } };
                        }
                    case "Carrier/BranchData":
                        return branches.Where(b => (string)b["CountryCode"] == q["countryID"]).ToList();
                    default:
                        throw new InvalidOperationException("Unknown route GET " + route);
                }
            }
        }

        static string CarrierName(string carrierName)
        {
            if (string.IsNullOrEmpty(carrierName))
            {
                throw new ArgumentException("carrierName is empty");
            }
            return carrierName;
        }

        static int ShipmentID(NameValueCollection q)
        {
            int shipmentID;
            if (!int.TryParse(q["shipmentID"], NumberStyles.Integer, CultureInfo.InvariantCulture, out shipmentID) || shipmentID <= 0)
            {
                throw new ArgumentOutOfRangeException("shipmentID", q["shipmentID"], "shipmentID must be greater than 0");
            }
            return shipmentID;
        }

        int KnownShipmentID(NameValueCollection q)
        {
            var shipmentID = ShipmentID(q);
            if (!shipments.ContainsKey(shipmentID))
            {
                throw new KeyNotFoundException("Shipment " + shipmentID.ToString(CultureInfo.InvariantCulture) + " is unknown");
            }
            return shipmentID;
        }
    }
}
