using System;

namespace selleNex.Common
{
	/// <summary>
	/// When this is filled by RestApi's parser, only its string, int and long properties are set.
	/// The DateTime? property keeps its default value.
	/// </summary>
	public class NumberRangeReply
	{
        public int NumberTypeID { get; set; }
        public int ClientID { get; set; }
        public int OrgUnitID { get; set; }
        public string ForeignClientID { get; set; }
        public int CustomerNumber { get; set; }
        public string HighestSeverity { get; set; }
        public string Notifications { get; set; }
        public string JobID { get; set; }
        public int CarrierID { get; set; }
        public int ShippingCenterNumber { get; set; }
        public int CustomerCenterNumber { get; set; }
        public string ForeignNumberRangeType { get; set; }
        public int ForeignNumberType { get; set; }
        public long NumberRangeFrom { get; set; }
        public long NumberRangeTo { get; set; }
        public long NumberRangeFree { get; set; }
        public DateTime? ValidUntil { get; set; }
        public string WebServiceUrl { get; set; }
        public string RequestString { get; set; }
        public string ResponseString { get; set; }
	}
}
