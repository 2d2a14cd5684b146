/*
 * Holds the reply to a shipment routing check as plain strings only: a status, a message, an error
 * type, fifteen numbered Info values and five InfoLarge values. Properties that the reply does not
 * name stay null, and in the rows CarrierTests reads such a property appears as the text NULL.
 */
namespace selleNex.Common
{
	/// <summary>
	/// The reply of Carrier/CheckShipmentRouting. Every property is a string, so RestApi's parser
	/// can fill each one by exact name.
	/// </summary>
	public class ShipmentRoutingReply
	{
        public string ResponseStatus { get; set; }
        public string ResponseMessage { get; set; }
        public string ErrorType { get; set; }
        public string Info1 { get; set; }
        public string Info2 { get; set; }
        public string Info3 { get; set; }
        public string Info4 { get; set; }
        public string Info5 { get; set; }
        public string Info6 { get; set; }
        public string Info7 { get; set; }
        public string Info8 { get; set; }
        public string Info9 { get; set; }
        public string Info10 { get; set; }
        public string Info11 { get; set; }
        public string Info12 { get; set; }
        public string Info13 { get; set; }
        public string Info14 { get; set; }
        public string Info15 { get; set; }
        public string InfoLarge1 { get; set; }
        public string InfoLarge2 { get; set; }
        public string InfoLarge3 { get; set; }
        public string InfoLarge4 { get; set; }
        public string InfoLarge5 { get; set; }
	}
}
