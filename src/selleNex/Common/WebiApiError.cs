namespace selleNex.Common
{
	/// <summary>
	/// The error body that the web service sends with a failed call. RestApi fills it by exact
	/// property name.
	/// </summary>
	public class WebiApiError
	{
        public string ExceptionMessage { get; set; }
        public string ExceptionType { get; set; }
	}
}
