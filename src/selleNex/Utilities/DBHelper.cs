using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;


namespace selleNex.Utilities
{
    /// <summary>
    /// Extension entry points that build a fresh Materializer per call, so the property reflection
    /// is redone on every call.
    /// </summary>
    public static class DBHelper
    {
        private const string ConnectionStringKey = "shippingNETBasic";

        private static DbProviderFactory _defaultFactory;

        #region Materialize

        /// <summary>
        /// Parses any object from IDataReader
        /// </summary>
        /// <param name="reader">Reader from which the object to be materialized</param>
        /// <returns>Materialized type.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validated by the called method.")]
        public static List<T> MaterializeList<T>(this IDataReader reader)
            where T : class
        {
            // The null prefix means columns must match property or ColumnAttribute names exactly,
            // ignoring case.
            return reader.MaterializeList<T>(null);
        }

        /// <summary>
        /// Parses any object from IDataReader
        /// </summary>
        /// <param name="reader">Reader from which the object to be materialized</param>
        /// <param name="numberOfRecords">Number of records from NumberOfRecords column</param>
        /// <returns>Materialized type.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validated by the called method.")]
        public static List<T> MaterializeList<T>(this IDataReader reader, out int numberOfRecords)
            where T : class
        {
            return reader.MaterializeList<T>(null, out numberOfRecords);
        }

        /// <summary>
        /// Parses any object from IDataReader
        /// </summary>
        /// <param name="reader">Reader from which the object to be materialized</param>
        /// <param name="aliasPrefix">Alias used for column names, if any</param> 
        /// <returns>Materialized type.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validated by the called method.")]
        public static List<T> MaterializeList<T>(this IDataReader reader, string aliasPrefix)
            where T : class
        {
            // Returns null for a null reader and may contain null entries for rows where no
            // property received a value.
            var m = new Materializer<T>(aliasPrefix);
            return m.MaterializeList(reader);
        }

        /// <summary>
        /// Parses any object from IDataReader
        /// </summary>
        /// <param name="reader">Reader from which the object to be materialized</param>
        /// <param name="numberOfRecords">Number of records from NumberOfRecords column</param>
        /// <param name="aliasPrefix">Alias used for column names, if any</param> 
        /// <returns>Materialized type.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validated by the called method.")]
        public static List<T> MaterializeList<T>(this IDataReader reader, string aliasPrefix, out int numberOfRecords)
            where T : class
        {
            var m = new Materializer<T>(aliasPrefix);
            return m.MaterializeList(reader, out numberOfRecords);
        }

        /// <summary>
        /// Parses any object from IDataReader
        /// </summary>
        /// <param name="reader">Reader from which the object to be materialized</param>
        /// <returns>Materialized type.</returns>
        public static T MaterializeFirst<T>(this IDataReader reader)
            where T : class
        {
            return reader.MaterializeFirst<T>(null);
        }

        /// <summary>
        /// Parses any object from IDataReader
        /// </summary>
        /// <param name="reader">Reader from which the object to be materialized</param>
        /// <param name="aliasPrefix">Alias used for column names, if any</param> 
        /// <returns>Materialized type.</returns>
        public static T MaterializeFirst<T>(this IDataReader reader, string aliasPrefix)
            where T : class
        {
            // Reads at most one row from the reader.
            var m = new Materializer<T>(aliasPrefix);
            return m.MaterializeFirst(reader);
        }

        /// <summary>
        /// Parses any object from IDataReader
        /// </summary>
        /// <param name="reader">Reader from which the object to be materialized</param>
        /// <returns>Materialized type.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validated by the called method.")]
        public static T MaterializeRow<T>(this IDataReader reader)
            where T : class
        {
            return reader.MaterializeRow<T>(null);
        }

        /// <summary>
        /// Parses any object from IDataReader
        /// </summary>
        /// <param name="reader">Reader from which the object to be materialized</param>
        /// <param name="numberOfRecords">Number of records from NumberOfRecords column</param>
        /// <returns>Materialized type.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validated by the called method.")]
        public static T MaterializeRow<T>(this IDataReader reader, out int numberOfRecords)
            where T : class
        {
            return reader.MaterializeRow<T>(null, out numberOfRecords);
        }

        /// <summary>
        /// Parses any object from IDataReader
        /// </summary>
        /// <param name="reader">Reader from which the object to be materialized</param>
        /// <param name="aliasPrefix">Alias used for column names, if any</param> 
        /// <returns>Materialized type.</returns>
        public static T MaterializeRow<T>(this IDataReader reader, string aliasPrefix)
            where T : class
        {
            // Maps the reader's current row without calling Read, so the caller must position the
            // reader first.
            var m = new Materializer<T>(aliasPrefix);
            return m.MaterializeRow(reader);
        }

        /// <summary>
        /// Parses any object from IDataReader
        /// </summary>
        /// <param name="reader">Reader from which the object to be materialized</param>
        /// <param name="numberOfRecords">Number of records from NumberOfRecords column</param>
        /// <param name="aliasPrefix">Alias used for column names, if any</param> 
        /// <returns>Materialized type.</returns>
        public static T MaterializeRow<T>(this IDataReader reader, string aliasPrefix, out int numberOfRecords)
            where T : class
        {
            var m = new Materializer<T>(aliasPrefix);
            return m.MaterializeRow(reader, out numberOfRecords);
        }

        #endregion

        #region Conversions

        /// <summary>
        /// Returns null on any failure, including a missing "shippingNETBasic" entry.
        /// </summary>
        public static DbConnection CreateConnection()
        {
            try
            {
                var cs = ConfigurationManager.ConnectionStrings[ConnectionStringKey];

                // The factory is resolved from the first successful lookup only, so later
                // provider-name changes are not picked up.
                if (_defaultFactory == null)
                {
                    _defaultFactory = DbProviderFactories.GetFactory(cs.ProviderName);
                }

                var connection = _defaultFactory.CreateConnection();

                // The provider factory may return null, and that null is passed back to the
                // caller.
                if (connection != null)
                {

                    connection.ConnectionString = cs.ConnectionString;
                }

                return connection;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion
    }
}
