/*
 * Holds the result of a collo label request as a plain data carrier with no logic: every member is
 * a public get/set auto-property, so any code can fill or read each field independently and no
 * call order is required.
 */
namespace selleNex.Common
{
	public class ColloLabelInfoReply
	{
        /// <summary>
        /// ColloID is the only int member, so it starts at zero, while every string member starts
        /// null until assigned.
        /// </summary>
        public int ColloID { get; set; }
        public string ZPLText { get; set; }
        public string PDFContent { get; set; }
        public string HighestSeverity { get; set; }
        public string Notifications { get; set; }
        public string JobID { get; set; }
        public string CarrierCode { get; set; }
        public string ServiceTypeDescription { get; set; }
        public string PackagingDescription { get; set; }
        public string UrsaPrefixCode { get; set; }
        public string UrsaSuffixCode { get; set; }
        public string DestinationLocationID { get; set; }
        public string DestinationServiceArea { get; set; }
        public string AirportID { get; set; }
        public string ServiceCode { get; set; }
        public string TrackingNumber { get; set; }
        public string MasterTrackingNumber { get; set; }
        public string Consignment { get; set; }
        public string LabelDataXml { get; set; }
        public string Barcode1 { get; set; }
        public string Barcode2 { get; set; }
        public string ForeignBarcode1 { get; set; }
        public string ForeignBarcode2 { get; set; }
        /// <summary>
        /// The twelve sort code slots, SortCode01 through SortCode12, are separate properties
        /// rather than a collection, so a caller needing them in order must read each by name.
        /// </summary>
        public string SortCode01 { get; set; }
        public string SortCode02 { get; set; }
        public string SortCode03 { get; set; }
        public string SortCode04 { get; set; }
        public string SortCode05 { get; set; }
        public string SortCode06 { get; set; }
        public string SortCode07 { get; set; }
        public string SortCode08 { get; set; }
        public string SortCode09 { get; set; }
        public string SortCode10 { get; set; }
        public string SortCode11 { get; set; }
        public string SortCode12 { get; set; }
        public string DepotName { get; set; }
        public string Warnings { get; set; }
        public string WebServiceUrl { get; set; }
        public string RequestString { get; set; }
        public string ResponseString { get; set; }
        public string ShipmentCode { get; set; }
        public string AdditionalContentXml { get; set; }

		/// <summary>
		/// The empty parameterless constructor creates the object before any property is set and
		/// initializes nothing itself.
		/// </summary>
		public ColloLabelInfoReply()
		{
		}
	}
}
