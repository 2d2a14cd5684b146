/*
 * Tests how a data reader is mapped onto objects. An in-memory DataTable stands in for query
 * results, and each column is matched to a property by name or by its Column attribute. The tests
 * cover whitespace trimming, DBNull handling, column prefixes and the NumberOfRecords column. They
 * also cover reading the first row or the row the reader already points at, conversion of Guid,
 * short, byte and enum values, and the connection factory.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using selleNex.Utilities;
using Xunit;

namespace BackEnd.Tests
{
    public class DBHelperTests
    {
        public class Branch
        {
            public string Name { get; set; }
            /// <summary>
            /// The reader's column is lowercase zip_code, so this mapping only works if attribute
            /// names are matched without regard to case.
            /// </summary>
            [Column(Name = "ZIP_CODE")]
            public string PostalCode { get; set; }
            public int? Count { get; set; }
            /// <summary>
            /// The initializer shows that a DBNull column leaves the property at its default and
            /// does not overwrite it with null.
            /// </summary>
            public string Note { get; set; } = "default";
        }

        /// <summary>
        /// The prefix is put in front of the four property columns only, so aliased results can be
        /// mapped by passing the same prefix back.
        /// </summary>
        static IDataReader Reader(string prefix)
        {
            var table = new DataTable();
            foreach (var column in new[] { "Name", "zip_code", "Count", "Note" })
            {
                table.Columns.Add(prefix + column, column == "Count" ? typeof(int) : typeof(string));
            }
            table.Columns.Add("NumberOfRecords", typeof(int));
            // Each row carries 2 in NumberOfRecords, which becomes the out value; the padded name
            // checks trimming and DBNull checks both the nullable int and the defaulted string.
            table.Rows.Add("Mitte  ", "10115", 5, DBNull.Value, 2);
            table.Rows.Add("Wien", "1010", DBNull.Value, "n", 2);
            return table.CreateDataReader();
        }

        [Fact]
        public void MaterializeMapsColumnsToProperties()
        {
            int numberOfRecords;
            var list = Reader("").MaterializeList<Branch>(out numberOfRecords);

            Assert.Equal(2, list.Count);
            Assert.Equal(2, numberOfRecords);
            Assert.Equal("Mitte", list[0].Name);
            Assert.Equal("10115", list[0].PostalCode);
            Assert.Equal(5, list[0].Count);
            Assert.Equal("default", list[0].Note);
            Assert.Null(list[1].Count);
            Assert.Equal("n", list[1].Note);

            var aliased = Reader("b_").MaterializeList<Branch>("b_");
            Assert.Equal("1010", aliased[1].PostalCode);

            Assert.Equal("Mitte", Reader("").MaterializeFirst<Branch>().Name);

            var reader = Reader("");
            // After two Read calls the reader sits on the second row, and MaterializeRow must map
            // that row without moving on.
            reader.Read();
            reader.Read();
            Assert.Equal("Wien", reader.MaterializeRow<Branch>().Name);
        }

        public enum Kind { Parcel, Pallet }

        public class Package
        {
            public Guid ID { get; set; }
            public short Count { get; set; }
            public byte Flags { get; set; }
            public Kind? Type { get; set; }
        }

        [Fact]
        public void MaterializeParsesGuidShortByteAndEnumColumns()
        {
            var id = Guid.NewGuid();
            var table = new DataTable();
            table.Columns.Add("ID", typeof(Guid));
            table.Columns.Add("Count", typeof(short));
            table.Columns.Add("Flags", typeof(byte));
            table.Columns.Add("Type", typeof(int));
            // The enum column is stored as int 1, which must become the second Kind member,
            // Pallet.
            table.Rows.Add(id, (short)-3, (byte)200, 1);

            var package = table.CreateDataReader().MaterializeFirst<Package>();

            Assert.Equal(id, package.ID);
            Assert.Equal(-3, package.Count);
            Assert.Equal(200, package.Flags);
            Assert.Equal(Kind.Pallet, package.Type);
        }

        [Fact]
        public void CreateConnectionUsesTheConfiguredProvider()
        {
            var connection = DBHelper.CreateConnection();

            Assert.IsType<SqlConnection>(connection);
            // The expected provider type and connection string come from the test project's
            // configuration.
            Assert.Equal("Data Source=localhost;Initial Catalog=shippingNET;Integrated Security=True", connection.ConnectionString);
        }
    }
}
