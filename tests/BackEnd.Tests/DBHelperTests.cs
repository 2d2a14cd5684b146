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
            [Column(Name = "ZIP_CODE")]
            public string PostalCode { get; set; }
            public int? Count { get; set; }
            public string Note { get; set; } = "default";
        }

        static IDataReader Reader(string prefix)
        {
            var table = new DataTable();
            foreach (var column in new[] { "Name", "zip_code", "Count", "Note" })
            {
                table.Columns.Add(prefix + column, column == "Count" ? typeof(int) : typeof(string));
            }
            table.Columns.Add("NumberOfRecords", typeof(int));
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
            reader.Read();
            reader.Read();
            Assert.Equal("Wien", reader.MaterializeRow<Branch>().Name);
        }

        [Fact]
        public void CreateConnectionUsesTheConfiguredProvider()
        {
            var connection = DBHelper.CreateConnection();

            Assert.IsType<SqlConnection>(connection);
            Assert.Equal("Data Source=localhost;Initial Catalog=shippingNET;Integrated Security=True", connection.ConnectionString);
        }
    }
}
