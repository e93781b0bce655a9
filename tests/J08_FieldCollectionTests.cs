/*
 * Tests FieldCollection, which loads field definitions from tblDtsFields in the cenDef store and
 * looks them up in many ways. The constructor inserts four definitions: a status choice field on
 * tblStatus filtered to nID < 3, two fields on the same tblPeople column tName, and a tName field
 * on a 1:1 table. It also links field 12 to field 1, registers the tblStatus choices, and creates
 * a tblPeople table. The tests read the collection back, convert choice names and IDs through it,
 * reload it after new rows are added, and read a filtered choice list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace CyneZo.Tests
{
    public class J08_FieldCollectionTests : IDisposable
    {
        private readonly TestServer _server = new TestServer();
        private readonly VNDataStoreCollection _stores;
        private readonly VNDataStore _def;

        /// <summary>
        /// A minimal IVNTableDef, giving only a store type and a table name, for the IsInTable
        /// checks.
        /// </summary>
        private class TableDef : IVNTableDef
        {
            public VNDataStore.DataStoreType DataStore { get; set; }
            public string Name { get; set; }
        }

        public J08_FieldCollectionTests()
        {
            _stores = _server.Stores();
            _def = _stores.Get(VNDataStore.DataStoreType.cenDef);
            // Fields 1 and 5 sit on tab 3, and fields 9 and 12 on tab 4. Fields 5 and 12 map to
            // the same tName column of tblPeople.
            AddField(1, "nStatus", "tblPeople", DataType.SingleChoice, "Status", "StatusGID", TableRelationshipType.RelationshipTypeMainTable, "tblStatus", "nID < 3", 3);
            AddField(5, "tName", "tblPeople", DataType.Text, "Name", "", TableRelationshipType.RelationshipTypeMainTable, "", "", 3);
            AddField(9, "tName", "tblExtra", DataType.Text, "Extra name", "", TableRelationshipType.RelationshipType1_1Table, "", "", 4);
            AddField(12, "tName", "tblPeople", DataType.Text, "<Full name>", "", TableRelationshipType.RelationshipTypeMainTable, "", "", 4);
            // nRelatedField is not set by AddField, so it is set here to link field 12 to field 1.
            _def.ExecuteNonQuery("UPDATE [tblDtsFields] SET [nRelatedField] = 1 WHERE [nID] = 12");
            ChoiceTable.CreateAndRegister(new ChoiceTableDef { SourceTableName = "tblStatus", DefaultChoices = new[] { "Open", "Shut", "Gone" } }, _stores);
            _def.ExecuteNonQuery("CREATE TABLE [tblPeople] ([nID] INT NOT NULL, [nStatus] INT NULL)");
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        /// <summary>
        /// The gid argument is written to tOrigCaption. Both the field's table and its value table
        /// are marked as cenUsers.
        /// </summary>
        private void AddField(int id, string name, string table, DataType type, string caption, string gid, TableRelationshipType rel, string choices, string where, int tab)
        {
            var sql = new SQLStatementBuilder();
            sql.Start_Insert(Field.TBL_DTS_FIELDS);
            sql.AddInsertField("nID", id);
            sql.AddInsertField("tName", name);
            sql.AddInsertField("tTableName", table);
            sql.AddInsertField("nTableDSType", (int)VNDataStore.DataStoreType.cenUsers);
            sql.AddInsertField("nDataType", (int)type);
            sql.AddInsertField("tCaption", caption);
            sql.AddInsertField("tOrigCaption", gid);
            sql.AddInsertField("nRelationshipType", (int)rel);
            sql.AddInsertField("tFieldValuesTable", choices);
            sql.AddInsertField("nValueTableDSType", (int)VNDataStore.DataStoreType.cenUsers);
            sql.AddInsertField("tWhere", where);
            sql.AddInsertField("nDestinationTabID", tab);
            sql.FinishInsert();
            _def.ExecuteNonQuery(sql);
        }

        [Fact]
        public void LoadsFieldsFromTheDefinitionStore()
        {
            var fields = new FieldCollection(_stores);
            // The collection lists the fields in ID order.
            Assert.Equal(new[] { 1, 5, 9, 12 }, fields.List.Select(f => f.ID));
            Field status = fields.GetField(1);
            // The GID comes from tOrigCaption. The choice table columns default to nID and tName
            // even though the definition left them unset.
            Assert.Equal(("nStatus", "StatusGID", "Status", 0), (status.Name, status.GID, status.Caption, status.DataSize));
            Assert.Equal(("tblStatus", "nID", "tName"), (status.ChoiceTable, status.ChoiceTable_IDField, status.ChoiceTable_NameField));
            // Field 5 was inserted with an empty gid and reports its caption, "Name", as its GID.
            Assert.Equal("Name", fields.GetField(5).GID);
            Assert.Equal("Shut", fields.GetLookupTableName("nStatus", 2));
        }

        [Fact]
        public void LooksFieldsUpByIDGIDCaptionAndName()
        {
            var fields = new FieldCollection(_stores, Field.TBL_DTS_FIELDS);
            Assert.Null(fields.GetField(77));
            // GID lookup ignores case, and the same overload also matches by caption.
            Assert.Equal(1, fields.GetField("statusgid").ID);
            Assert.Equal(9, fields.GetField("Extra name").ID);
            // An unknown name, or an empty one, returns null.
            Assert.Null(fields.GetField("nothing", false));
            Assert.Null(fields.GetField(""));

            // A non-zero ID wins over the name. With ID 0 the GID is tried, then the name ignoring
            // case, where "TNAME" finds field 5 before field 12.
            Assert.Equal(5, fields.GetField(new DeclaredDtsField(5, "ignored")).ID);
            Assert.Equal(1, fields.GetField(new DeclaredDtsField(0, "", "StatusGID")).ID);
            Assert.Equal(5, fields.GetField(new DeclaredDtsField(0, "TNAME")).ID);
            Assert.Null(fields.GetField((DeclaredDtsField)null));

            Assert.Equal(5, fields.GetFirstField("tName", TableRelationshipType.RelationshipTypeMainTable).ID);
            Assert.Equal(9, fields.GetFirstField("tName", TableRelationshipType.RelationshipType1_1Table).ID);
            // "Status" matches field 1 through its caption even though field 1 is a main-table
            // field.
            Assert.Equal(1, fields.GetFirstField("Status", TableRelationshipType.RelationshipType1_1Table).ID);
            Assert.Equal(9, fields.GetFirstField("tname", "TBLEXTRA", (int)VNDataStore.DataStoreType.cenUsers).ID);
            // Store type 64 matches no field, so the result is null.
            Assert.Null(fields.GetFirstField("tName", "tblExtra", 64));
            // Field 12 is found through the nRelatedField link set in the constructor.
            Assert.Equal(12, fields.FirstWithRelatedField(1).ID);
            Assert.True(fields.Exists(9) && !fields.Exists(10));
            Assert.Equal(new[] { 9, 12 }, fields.FindAll(f => f.TabID == 4).Select(f => f.ID));
        }

        [Fact]
        public void WalksThePossibleIDsInTurn()
        {
            var fields = new FieldCollection(_stores);
            // The candidate IDs are tried in order: 12 qualifies first, and field 9 alone does
            // not, as a 1:1 field.
            Assert.Equal(12, fields.GetFirstField("tName", TableRelationshipType.RelationshipTypeMainTable, new[] { 12, 9 }).ID);
            Assert.Equal(5, fields.GetFirstField("tName", TableRelationshipType.RelationshipTypeMainTable, new[] { 5 }).ID);
            Assert.Null(fields.GetFirstField("tName", TableRelationshipType.RelationshipTypeMainTable, new[] { 9 }));
        }

        [Fact]
        public void FieldsOfTheSameColumnAndOfATable()
        {
            var fields = new FieldCollection(_stores);
            Assert.Equal(new[] { 5, 12 }, fields.GetFieldIDs_SameDBField(fields.GetField(5)));
            Assert.Equal(new[] { 5, 12 }, fields.GetFields_SameDBField(fields.GetField(12)).Select(f => f.ID));
            // A Field that is not in the collection has no matching column group, so the result is
            // null.
            Assert.Null(fields.GetFieldIDs_SameDBField(new Field(_stores) { Name = "x", Table = "y" }));

            VNDataStore users = _stores.Get(VNDataStore.DataStoreType.cenUsers);
            Assert.Equal(new List<int> { 1, 5 }, fields.GetFieldIDsInTable("tblPeople", TableRelationshipType.RelationshipTypeMainTable, users, false));
            // Passing true narrows the result to field 1 only.
            Assert.Equal(new List<int> { 1 }, fields.GetFieldIDsInTable("tblPeople", TableRelationshipType.RelationshipTypeMainTable, users, true));
            // The query names the CenDef database explicitly, so it can be run from any store.
            Assert.Equal("SELECT [nID] FROM [CenDef].dbo.[tblDtsFields] WHERE [nDestinationTabID] = 3", Sql.Norm(fields.GetQuery_FieldIDsInTab(3)));
            Assert.Equal(new[] { 1, 5 }, _def.Execute_GetIDs(fields.GetQuery_FieldIDsInTab(3)));
            File.WriteAllBytes(Path.Combine(_server.Folder, "Other.db"), new byte[0]);
            // A separate, empty Other store runs the tab 4 query and still gets fields 9 and 12
            // from CenDef.
            var other = new VNDataStore(TestServer.Store(_server.Folder, "Other", VNDataStore.DataStoreType.cenUsers));
            Assert.Equal(new[] { 9, 12 }, other.Execute_GetIDs(fields.GetQuery_FieldIDsInTab(4)));
        }

        [Fact]
        public void ConvertsChoiceNamesAndIDs()
        {
            var fields = new FieldCollection(_stores);
            Assert.Equal("Gone", fields.ConvertToChoiceName(new DeclaredDtsField(1, "nStatus"), 3));
            Assert.Equal(2, fields.ConvertToChoiceID(new DeclaredDtsField(0, "", "StatusGID"), "Shut"));
            // A field that cannot be found gives -5555 for an ID conversion and an empty string
            // for a name conversion.
            Assert.Equal(-5555, fields.ConvertToChoiceID(new DeclaredDtsField(77, "none"), "Shut"));
            Assert.Equal("", fields.ConvertToChoiceName(new DeclaredDtsField(77, "none"), 1));

            Field status = fields.GetField(1);
            // A numeric string is converted to the name of that ID, while a name passes through
            // unchanged.
            Assert.Equal("Open", status.ConvertToChoiceNameIfNeeded("1"));
            Assert.Equal("Open", status.ConvertToChoiceNameIfNeeded("Open"));
            Assert.Equal(new[] { "Shut", "Gone" }, status.ConvertToChoiceNameIfNeeded(new[] { "2", "3" }));
            // Field 5 is not a choice field, so converting its array gives null.
            Assert.Null(fields.GetField(5).ConvertToChoiceNameIfNeeded(new[] { "2" }));
            Assert.Equal(3, status.ConvertToChoiceIDIfNeeded("Gone"));
            // A numeric string is returned as its number even though no choice has ID 8.
            Assert.Equal(8, status.ConvertToChoiceIDIfNeeded("8"));
            Assert.Equal(-5555, fields.GetField(5).ConvertToChoiceIDIfNeeded("Ann"));
            // ChoiceValues hands back the same instance on each access.
            Assert.Same(status.ChoiceValues, status.ChoiceValues);
        }

        [Fact]
        public void ReloadReadsNewRowsAndFieldsKnowTheirTable()
        {
            var fields = new FieldCollection(_stores);
            AddField(20, "nAge", "tblPeople", DataType.Number, "Age", "", TableRelationshipType.RelationshipTypeMainTable, "", "", 3);
            // The collection is a snapshot: a row inserted after loading stays invisible until
            // Reload.
            Assert.Null(fields.GetField(20));
            fields.Reload();
            Assert.Equal("nAge", fields.GetField(20).Name);
            _def.ExecuteNonQuery("CREATE VIEW [vFieldFive] AS SELECT * FROM [tblDtsFields] WHERE [nID] = 5");
            // A collection built over a view of tblDtsFields reads only the one row the view
            // exposes.
            var five = new FieldCollection(_stores, "vFieldFive");
            five.Reload();
            Assert.Equal(new[] { 5 }, five.List.Select(f => f.ID));

            Field age = fields.GetField(20);
            // The table name is compared without regard to case, and the store type must match as
            // well.
            Assert.True(age.IsInTable(new TableDef { DataStore = VNDataStore.DataStoreType.cenUsers, Name = "TBLPEOPLE" }));
            Assert.False(age.IsInTable(new TableDef { DataStore = VNDataStore.DataStoreType.cenDef, Name = "tblPeople" }));
            Assert.False(age.IsInTable(new TableDef { DataStore = VNDataStore.DataStoreType.cenUsers, Name = "tblExtra" }));
        }

        [Fact]
        public void AFilteredChoiceListGetsOnlyItsRows()
        {
            var fields = new FieldCollection(_stores);
            DataAccessChoiceTable list = fields.GetField(1).GetChoiceList(_stores);
            // The list applies the field's nID < 3 filter, so Gone is left out. Calling GetAll a
            // second time gives the same count.
            Assert.Equal(new[] { "Open", "Shut" }, list.GetAll().Select(c => c.Name));
            Assert.Equal(2, list.GetAll().Count());
        }
    }
}
