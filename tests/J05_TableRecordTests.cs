/*
 * Checks the row-level operations of DBTable on an eight-column tblPeople table seeded with rows
 * whose nID values are 1, 2 and 0. The Person record saves typed field values through SaveRecord,
 * which inserts the row the first time and updates it afterwards. The other tests cover the
 * different forms of the existence checks, the max and ID lookups, and deletes by ID or by a
 * SQLStatementBuilder condition. The row whose nID is 0 is there to show how the ID-returning
 * lookups treat an ID of 0.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace CyneZo.Tests
{
    public class J05_TableRecordTests : IDisposable
    {
        private readonly TestServer _server = new TestServer();
        private readonly VNDataStore _ds;
        private readonly DBTable _people;

        public J05_TableRecordTests()
        {
            _ds = _server.Def();
            _ds.ExecuteNonQuery("CREATE TABLE [tblPeople] ([nID] INT NOT NULL, [tName] NVARCHAR (50) NULL, [nAge] INT NULL, [fActive] BIT NULL, " +
                "[dBorn] DATETIME NULL, [cPay] MONEY NULL, [tSecret] NVARCHAR (20) NULL, [nRate] DECIMAL (18,4) NULL); INSERT [tblPeople] ([nID], [tName], [nAge]) VALUES (1, 'Ann', 30); " +
                "INSERT [tblPeople] ([nID], [tName], [nAge]) VALUES (2, 'Bob', 40); INSERT [tblPeople] ([nID], [tName], [nAge]) VALUES (0, 'Zero', 50)");
            _people = _ds.GetTable("tblPeople");
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        /// <summary>
        /// A minimal IUpdateableRecord: an ID plus the list of column, value and type mappings that
        /// SaveRecord writes.
        /// </summary>
        private class Person : IUpdateableRecord
        {
            public int ID { get; set; }
            public List<FieldValueMapping> FieldValues { get; set; }
        }

        /// <summary>
        /// Builds a condition-only statement with one equality test; it is used for lookups and
        /// deletes.
        /// </summary>
        private SQLStatementBuilder Where(string field, string value)
        {
            var sql = new SQLStatementBuilder();
            sql.AddEqualCondition(field, value);
            return sql;
        }

        [Fact]
        public void SavesARecordByInsertingThenUpdating()
        {
            // The time includes seconds, so the exact comparison below checks that the full value
            // survives the round trip.
            var born = new DateTime(1990, 4, 5, 6, 7, 8);
            var person = new Person
            {
                ID = 7,
                FieldValues = new List<FieldValueMapping>
                {
                    new FieldValueMapping("tName", "Cy", DataType.Text), new FieldValueMapping("nAge", 9, DataType.Number),
                    new FieldValueMapping("fActive", true, DataType.Boolean), new FieldValueMapping("dBorn", born, DataType.DateTime),
                    new FieldValueMapping("cPay", 12.5m, DataType.Currency), new FieldValueMapping("tSecret", "x", DataType.Password), new FieldValueMapping("nRate", 2.75m, DataType.Decimal)
                }
            };
            // No row has nID 7 yet, so this save inserts one.
            Assert.True(_people.SaveRecord(person));
            Assert.Equal("Cy", _people.GetRecordValue(7, "nID", "tName"));
            // IfNullDate and IfNullCurrency turn the object that GetRecordValue returns into a
            // typed value for comparison.
            Assert.Equal(born, MqUtilsNET.MqCenUtils.IfNullDate(_people.GetRecordValue(7, "nID", "dBorn")));
            Assert.Equal(12.5m, MqUtilsNET.MqCenUtils.IfNullCurrency(_people.GetRecordValue(7, "nID", "cPay")));
            Assert.Equal(("x", 2.75m), (_people.GetRecordValue(7, "nID", "tSecret"), MqUtilsNET.MqCenUtils.IfNullCurrency(_people.GetRecordValue(7, "nID", "nRate"))));

            // Indexes follow the initializer order: 0 is tName, 2 is fActive, 5 is tSecret and 6
            // is nRate.
            person.FieldValues[0].Value = "Cyd";
            person.FieldValues[2].Value = false;
            person.FieldValues[5].Value = "y";
            person.FieldValues[6].Value = 3.5m;
            Assert.True(_people.SaveRecord(person));
            Assert.Equal("Cyd", _people.GetRecordValue(7, "nID", "tName"));
            Assert.Equal(("y", 3.5m), (_people.GetRecordValue(7, "nID", "tSecret"), MqUtilsNET.MqCenUtils.IfNullCurrency(_people.GetRecordValue(7, "nID", "nRate"))));
            // The Boolean false is stored and read back as 0.
            Assert.Equal(0, _people.GetRecordValue(7, "nID", "fActive"));
            // Three seeded rows plus one: the second save updated row 7 instead of inserting it
            // again.
            Assert.Equal(4, _ds.ExecuteScalar("SELECT COUNT(*) FROM [tblPeople]"));
        }

        [Fact]
        public void RecordExistsInEachForm()
        {
            Assert.True(_people.RecordExists(2, "nID"));
            Assert.False(_people.RecordExists(5, "nID"));

            int found;
            Assert.True(_people.RecordExists(Where("tName", "Bob"), out found));
            Assert.Equal(2, found);
            // The Zero row matches, but its nID is 0, so the out form reports false and
            // ID_NotFound. The plain condition form below does find it.
            Assert.False(_people.RecordExists(Where("tName", "Zero"), out found));
            Assert.Equal(DBTable.ID_NotFound, found);

            Assert.True(_people.RecordExists(Where("tName", "Zero")));
            Assert.False(_people.RecordExists(Where("tName", "Nobody")));

            // The field and value form matches without regard to case, so "aNN" finds Ann with ID
            // 1.
            Assert.True(_people.RecordExists("tName", "aNN", out found));
            Assert.Equal(1, found);
            Assert.True(_people.RecordExists("tName", "bob"));
            Assert.False(_people.RecordExists("tName", "Nobody"));
        }

        [Fact]
        public void MaxValuesAndIDs()
        {
            // The highest of 1, 2 and 0 is 2. With the condition, only Ann (age 30) qualifies,
            // giving 1.
            Assert.Equal(2, _people.GetMax("nID"));
            Assert.Equal(1, _people.GetMax("nID", "nAge < 35"));
            // tblNextID has no rows in a fresh Def store, and GetMax returns 0 for it.
            Assert.Equal(0, _ds.GetTable("tblNextID").GetMax("nID"));

            Assert.Equal(40, _people.GetRecordValue(2, "nID", "nAge"));
            // A missing row yields null rather than a default value.
            Assert.Null(_people.GetRecordValue(9, "nID", "nAge"));
            Assert.Equal(2, _people.GetRecordID("tName", "Bob", "nID"));
            Assert.Equal(DBTable.ID_NotFound, _people.GetRecordID("tName", "Nobody", "nID"));
            // The lookup value can be a number as well as text.
            Assert.Equal(1, _people.GetRecordID("nAge", 30, "nID"));
            Assert.Equal(DBTable.ID_NotFound, _people.GetRecordID("nAge", 99, "nID"));
        }

        [Fact]
        public void DeletesRecordsByIDOrConditions()
        {
            _people.DeleteRecord("nID", 1);
            Assert.False(_people.RecordExists(1, "nID"));
            _people.DeleteRecord(Where("tName", "Bob"));
            Assert.Equal(1, _ds.ExecuteScalar("SELECT COUNT(*) FROM [tblPeople]"));
            // An empty builder has no condition, so it deletes the one row left, Zero.
            _people.DeleteRecord(new SQLStatementBuilder());
            Assert.Equal(0, _ds.ExecuteScalar("SELECT COUNT(*) FROM [tblPeople]"));
        }
    }
}
