/*
 * A list of property mappings with a flag that Materializer sets after pruning them against a
 * reader's columns.
 */
using System.Collections.Generic;

namespace selleNex.Utilities
{
	public class PropertyInfoMappingCollection : List<PropertyInfoMapping>
	{
		public bool IsInitialized { get; set; }
	}
}
