/*
 * Holds a shipment pickup reply as settable int and string properties, the kinds RestApi's parser
 * fills from JSON keys of the same name: identifiers, severity and notifications, confirmation,
 * pickup XML, and raw request and response text.
 */
namespace selleNex.Common
{
	public class ShipmentPickupReply
	{
        public int ShipmentID { get; set; }
        public string HighestSeverity { get; set; }
        public string Notifications { get; set; }
        public string JobID { get; set; }
        public string ConfirmationNumber { get; set; }
        public string PickupDataXml { get; set; }
        public string Warnings { get; set; }
        public string WebServiceUrl { get; set; }
        public string RequestString { get; set; }
        public string ResponseString { get; set; }
        public string AdditionalString { get; set; }
        public string AdditionalContentXml { get; set; }
	}
}
