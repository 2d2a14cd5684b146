using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace selleNex.Utilities
{
	/// <summary>
	/// Maps reader columns to public instance properties by property name or by ColumnAttribute
	/// name, with an optional prefix.
	/// </summary>
	public class Materializer<T>
		where T : class
	{
		public const string NumberOfRecordsColumn = "NumberOfRecords";

		public string AliasPrefix { get; private set; }

		private Type Type { get; set; }

		private PropertyInfoMappingCollection MappingCollection { get; set; }

		private List<string> Columns { get; set; }

		private IDataReader CurrentReader { get; set; }

		public Materializer()
			: this(null) { }

		public Materializer(string aliasPrefix)
		{
			this.Type = typeof(T);
			this.AliasPrefix = aliasPrefix;

			this.CreateMappings();
		}

		/// <summary>
		/// Sets property to column relations
		/// </summary>
		private void CreateMappings()
		{
			this.MappingCollection = new PropertyInfoMappingCollection();

			foreach (var pi in Type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				var mapping = pi.Name;
				var customAttr = pi.GetCustomAttributes(typeof(ColumnAttribute), true)
					.OfType<ColumnAttribute>().FirstOrDefault();

				if (customAttr != null && !string.IsNullOrEmpty(customAttr.Name))
				{
					mapping = customAttr.Name;
				}

				// The prefix goes in front of every part. For example, prefix "A_" with mapping "X,Y"
				// gives parts "A_X" and "A_Y".
				if (!string.IsNullOrEmpty(AliasPrefix))
				{
					mapping = string.Join(",", mapping.Split(',').Select(x => AliasPrefix + x.Trim()));
				}

				MappingCollection.Add(new PropertyInfoMapping(pi, mapping));
			}
		}

		/// <summary>
		/// Materializes the first reader row only
		/// </summary>
		/// <param name="reader">Reader containing the data</param>
		/// <returns>Object of mapped type with the data materialized</returns>
		public T MaterializeRow(IDataReader reader)
		{
			int numberOfRecords; //not filled
			return MaterializeRow(reader, out numberOfRecords);
		}

		/// <summary>
		/// Materializes the first reader row only and gets the row's records number if a NumberOfRecords column is present
		/// </summary>
		/// <param name="reader">Reader containing the data</param>
		/// <param name="numberOfRecords">Number of records from NumberOfRecords column</param>
		/// <returns>Object of mapped type with the data materialized</returns>
		public T MaterializeRow(IDataReader reader, out int numberOfRecords)
		{
			if (reader == null)
			{
				numberOfRecords = 0;
				return null;
			}

			var fieldCount = 0;

			var result = Activator.CreateInstance(this.Type) as T;

			// The previous reader's columns pruned the mapping list, so a different reader needs
			// the full list rebuilt.
			if (!(CurrentReader == reader) && MappingCollection.IsInitialized)
			{
				CreateMappings();
			}

			CurrentReader = reader;

			if (!MappingCollection.IsInitialized)
			{
				// Column names are upper-cased to match the upper-cased mapping parts.
				Columns = Enumerable.Range(0, reader.FieldCount).Select(x => reader.GetName(x).ToUpper()).ToList();

				// Drops any property with a missing column part, so the name lookups below cannot
				// miss.
				foreach (var x in MappingCollection.Where(x => x.MappingParts.Any(y => !Columns.Contains(y))).ToList())
				{
					MappingCollection.Remove(x);
				}

				MappingCollection.IsInitialized = true;
			}

			foreach (var mapping in MappingCollection)
			{
				// DBNull converts to an empty string, so NULL columns are skipped and the property
				// keeps its default. Trailing spaces from padded char columns are trimmed.
				var mapped = mapping.MappingParts.Select(x => reader[x]).Select(x => x != null ? x.ToString().TrimEnd() : null).ToArray();

				if (!mapped.Any(x => string.IsNullOrEmpty(x)))
				{
					object objVal = null;
					var tp = mapping.BasePropertyType;
					// Only the first part is parsed, using the current culture. DateTime is set
					// only for single-part mappings, and types not listed here are assigned null.
					if (tp == typeof(string)) objVal = mapped[0];
					else if (tp == typeof(bool)) objVal = bool.Parse(mapped[0]);
					else if (tp == typeof(int)) objVal = int.Parse(mapped[0]);
					else if (tp == typeof(decimal)) objVal = decimal.Parse(mapped[0]);
					else if (tp == typeof(double)) objVal = double.Parse(mapped[0]);
					else if (tp == typeof(long)) objVal = long.Parse(mapped[0]);
					else if (tp == typeof(float)) objVal = float.Parse(mapped[0]);
					else if (tp == typeof(DateTime) && mapped.Length == 1) objVal = DateTime.Parse(mapped[0]);
					else if (tp == typeof(Guid)) objVal = Guid.Parse(mapped[0]);
					else if (tp == typeof(short)) objVal = short.Parse(mapped[0]);
					else if (tp == typeof(byte)) objVal = byte.Parse(mapped[0]);
					else if (tp.IsEnum) objVal = Enum.Parse(tp, mapped[0]);

					if (objVal != null) fieldCount++;
					mapping.PropertyInfo.SetValue(result, objVal, null);
				}
			}

			if (Columns.Contains(NumberOfRecordsColumn.ToUpper()))
			{
				// The cast requires the column to hold an int.
				numberOfRecords = (int)reader[NumberOfRecordsColumn];
			}
			else
			{
				numberOfRecords = 0;
			}

			// A row where nothing was set yields null instead of an empty object.
			if (fieldCount == 0) result = null;

			return result;
		}

		/// <summary>
		/// Materializes all rows of the reader
		/// </summary>
		/// <param name="reader">Reader containing the data</param>
		/// <returns>List of objects of mapped type with the data materialized</returns>
		public List<T> MaterializeList(IDataReader reader)
		{
			int numberOfRecords; //not filled
			return MaterializeList(reader, out numberOfRecords);
		}

		/// <summary>
		/// Materializes all rows of the reader and gets the reader's records number if a NumberOfRecords column is present
		/// </summary>
		/// <param name="reader">Reader containing the data</param>
		/// <param name="numberOfRecords">Number of records from NumberOfRecords column</param>
		/// <returns>List of objects of mapped type with the data materialized</returns>
		public List<T> MaterializeList(IDataReader reader, out int numberOfRecords)
		{
			return MaterializeList(reader, null, out numberOfRecords);
		}

		private List<T> MaterializeList(IDataReader reader, int? count, out int numberOfRecords)
		{
			numberOfRecords = 0;

			if (reader == null)
			{
				return null;
			}

			var ans = new List<T>();

			// A null count reads every row, and numberOfRecords ends up holding the last row's
			// value.
			while ((count == null || --count >= 0) && reader.Read())
			{
				ans.Add(MaterializeRow(reader, out numberOfRecords));
			}

			return ans;
		}

		/// <summary>
		/// Materializes the first row of the reader
		/// </summary>
		/// <param name="reader">Reader containing the data</param>
		/// <returns>Object of mapped type with the data materialized</returns>
		public T MaterializeFirst(IDataReader reader)
		{
			if (reader == null)
			{
				return null;
			}
			int numberOfRecords; //not filled

			// A count of 1 makes the list read at most one row.
			return MaterializeList(reader, 1, out numberOfRecords).FirstOrDefault();
		}
	}
}
