using System;
using System.Linq;
using System.Reflection;

namespace selleNex.Utilities
{
	public class PropertyInfoMapping
	{
		public PropertyInfo PropertyInfo { get; private set; }
		public Type BasePropertyType { get; private set; }

		public string Mapping { get; private set; }
		public string[] MappingParts { get; private set; }

		/// <summary>
		/// Creates a reader column name to a property mapping
		/// </summary>
		/// <param name="pi">Property info</param>
		/// <param name="mapping">Mapping string separated by "," if multiple properties are used for the object</param>
		public PropertyInfoMapping(PropertyInfo pi, string mapping)
		{
			PropertyInfo = pi;
			BasePropertyType = pi.PropertyType;
			// Unwraps generic types, so a Nullable<int> property is parsed as int.
			while (BasePropertyType.IsGenericType)
			{
				BasePropertyType = BasePropertyType.GetGenericArguments()[0];
			}

			// A comma-separated mapping names several columns. For example, "city, zip" becomes
			// ["CITY", "ZIP"].
			Mapping = mapping.Trim().ToUpper();
			var mParts = Mapping.Split(new char[] { ',' });
			MappingParts = mParts.Select(x => x.Trim()).ToArray();
		}
	}
}
