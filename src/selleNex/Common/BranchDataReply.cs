namespace selleNex.Common
{
	/// <summary>
	/// Holds public fields, not properties, so code that binds to properties skips them. Strings
	/// start null and numbers start at zero.
	/// </summary>
	public class BranchDataReply
	{
		public string BranchKey;
		public string Longname;
		public string Name1;
		public string Name2;
		public string Name3;
		public string BranchType;
		public long PAC;
		public string CountryCode;
		public string ProvinceCode;
		public string PostalCode;
		public string City;
		public string Street;
		public string StreetNumber;
		public string OpeningHourFormatted;
		public string Phone;
		public string Mobile;
		public string Email;
		/// <summary>
		/// An unset reply keeps 0 here, which is indistinguishable by value from a real coordinate
		/// of 0,0.
		/// </summary>
		public double Longitude;
		public double Latitude;
		public string BranchNumber;
		public string AirlineDistance;
		public string BranchDataXml;

		public BranchDataReply()
		{
		}
	}
}
