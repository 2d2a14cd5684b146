/*
 * Exception carrying a parsed WebiApiError, using that error's ExceptionMessage as its message.
 */
using System;

namespace selleNex.Common
{
	public class WebApiException : Exception
	{
		public WebiApiError Error {get; set;}
		
		public WebApiException(WebiApiError error) : base(error.ExceptionMessage)
		{
			Error = error;
		}
		
	}
}
