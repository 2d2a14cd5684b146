using System;

namespace selleNex.Utilities
{
	/// <summary>
	/// Names the reader column, or several columns separated by ",", that Materializer maps to the
	/// property in place of the property name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ColumnAttribute : Attribute
	{
		public string Name { get; set; }
	}
}
