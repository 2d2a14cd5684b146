namespace selleNex.Common
{
	/// <summary>
	/// Every member is an auto-property, so RestApi's parser fills each one by exact name. Strings
	/// start null and numbers start at zero.
	/// </summary>
	public class BranchDataReply
	{
		public string BranchKey { get; set; }
		public string Longname { get; set; }
		public string Name1 { get; set; }
		public string Name2 { get; set; }
		public string Name3 { get; set; }
		public string BranchType { get; set; }
		public long PAC { get; set; }
		public string CountryCode { get; set; }
		public string ProvinceCode { get; set; }
		public string PostalCode { get; set; }
		public string City { get; set; }
		public string Street { get; set; }
		public string StreetNumber { get; set; }
		public string OpeningHourFormatted { get; set; }
		public string Phone { get; set; }
		public string Mobile { get; set; }
		public string Email { get; set; }
		/// <summary>
		/// An unset reply keeps 0 here, which is indistinguishable by value from a real coordinate
		/// of 0,0.
		/// </summary>
		public double Longitude { get; set; }
		public double Latitude { get; set; }
		public string BranchNumber { get; set; }
		public string AirlineDistance { get; set; }
		public string BranchDataXml { get; set; }

		public BranchDataReply()
		{
		}
	}
}
